using StorageVision.Core;
using UnityEngine;

namespace StorageVision.Handlers
{
    /// <summary>
    /// Источник информации, на который смотрит игрок.
    /// </summary>
    internal interface ILookHandler
    {
        string Name { get; }
        bool Enabled { get; }

        /// <summary>
        /// Текст для панели. True означает, что объект узнан. Текст пустой, если узнанного источника сейчас нет.
        /// </summary>
        bool TryHandle(LookContext context, out string text, out GameObject highlightTarget);
    }
}

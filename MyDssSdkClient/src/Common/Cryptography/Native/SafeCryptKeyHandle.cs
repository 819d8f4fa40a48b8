using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace NortaVio.DSS.Common.Cryptography.Native
{
    /// <summary>
    /// Описатель ключа библиотеки myDssLibWrapper; освобождается через releaseKeyWrapper.
    /// </summary>
    public sealed class SafeCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeCryptKeyHandle() : base(true)
        {
        }

        /// <summary>
        /// Пустой описатель, который заполняет функция библиотеки.
        /// </summary>
        public static SafeCryptKeyHandle InvalidHandle => new SafeCryptKeyHandle();

        protected override bool ReleaseHandle()
        {
            return releaseKeyWrapper(handle) == NativeConstants.ERROR_SUCCESS;
        }

        [DllImport(@"lib\myDssLibWrapper.dll")]
        private static extern int releaseKeyWrapper(System.IntPtr handle);
    }
}

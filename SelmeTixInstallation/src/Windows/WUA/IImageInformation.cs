/*
 * Late-bound COM description of an image: its Source, alternative text, and integer Width and
 * Height, each read-only and bound by DispId.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("7C907864-346C-4AEB-8F3F-57DA289F969F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface IImageInformation
    {
        [DispId(1610743809)]
        string AltText { get; }

        [DispId(1610743810)]
        int Height { get; }

        [DispId(1610743811)]
        string Source { get; }

        [DispId(1610743812)]
        int Width { get; }
    }
}

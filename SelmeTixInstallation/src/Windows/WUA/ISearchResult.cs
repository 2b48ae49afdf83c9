/*
 * Late-bound COM outcome of a search: the ResultCode, the root categories of the category tree,
 * the Updates and any Warnings, each read-only and bound by DispId.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface ISearchResult
    {
        [DispId(1610743809)]
        OperationResultCode ResultCode { get; }

        [DispId(1610743810)]
        ICategoryCollection RootCategories { get; }

        [DispId(1610743811)]
        IUpdateCollection Updates { get; }

        [DispId(1610743812)]
        IUpdateExceptionCollection Warnings { get; }
    }
}

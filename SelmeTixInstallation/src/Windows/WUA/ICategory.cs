/*
 * Declares late-bound COM views of a category tree. Each ICategory links to its Parent and its
 * Children collection and lists its Updates. ICategoryCollection gives indexed and enumerable
 * access to categories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelmeTix.Installation.Windows.WUA
{
    [ComImport]
    [Guid("81DDC1B8-9D35-47A6-B471-5B80F519223B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    [DefaultMember("Name")]
    public interface ICategory
    {
        [DispId(1610743809)]
        string CategoryID { get; }

        [DispId(1610743810)]
        ICategoryCollection Children { get; }

        [DispId(1610743811)]
        string Description { get; }

        [DispId(1610743812)]
        IImageInformation Image { get; }

        /// <summary>
        /// DispId 0 makes Name the default member, agreeing with the DefaultMember attribute on the
        /// interface.
        /// </summary>
        [DispId(0)]
        string Name { get; }

        [DispId(1610743813)]
        int Order { get; }

        [DispId(1610743814)]
        ICategory Parent { get; }

        [DispId(1610743815)]
        string Type { get; }

        [DispId(1610743816)]
        IUpdateCollection Updates { get; }
    }

    [ComImport]
    [Guid("3A56BFB8-576C-43F7-9335-FE4838FD7E37")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(4288)]
    public interface ICategoryCollection : IEnumerable
    {
        [DispId(0)]
        ICategory this[int index] { get; }

        [DispId(1610743809)]
        int Count { get; }

        /// <summary>
        /// DispId -4 marks the enumerator COM hands out for foreach. The new modifier hides
        /// IEnumerable.GetEnumerator so calls bind to this one.
        /// </summary>
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }
}

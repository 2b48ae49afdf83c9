using SelmeTix.Installation.Manifest.Windows;
using SelmeTix.WebFrontend;

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Contains an array of actions, and other information, necessary to install a product.
    /// </summary>
    public abstract class InstallationManifest
    {
        /// <summary>
        /// The node name in the XML document that identifies the product.
        /// </summary>
        public const string RootProductNode = "Product";
        /// <summary>
        /// The node name in the XML document that identifies the fragment.
        /// 
        /// Fragments are essentially sub-document containers. You can use fragments to create
        /// re-useable components across platforms or products. When packaging, if there are
        /// multiple files with empty namespaces, the packager will choose the first and will
        /// ignore the rest. For this reason, we recommend you put the root node into a namespace
        /// to avoid this situation and guarantee that the fragments will be merged.
        /// 
        /// When merging fragments, the order that they are loaded will determine the order
        /// that they are added to the final output.
        /// </summary>
        public const string RootFragmentNode = "Fragment";
        /// <summary>
        /// The attribute in the root product file that contains the platform ID
        /// that the package is designed for.
        /// </summary>
        public const string PlatformAttribName = "Platform";


        /// <summary>
        /// Creates a new <see cref="IPlatformManifest"/> based on the product info and environment/platform.
        /// </summary>
        /// <returns></returns>
        public static IPlatformManifest Create(List<ManifestError> manifestErrors, XDocument product, IEnumerable<XDocument> fragments, ManifestOptions options)
        {
            // A document with no root element makes product.Root null. This happens, for example,
            // when Load found no Product manifest among its inputs.
            XAttribute platformAttrib = product.Root.Attribute(PlatformAttribName);

            if (platformAttrib == null)
                throw new InvalidDataException("The Product node is missing a platform.");

            // The platform value may contain preprocessor expressions, so it is expanded before
            // parsing.
            var preprocessor = options.CreatePreprocessor();

            ProductPlatform platform;
            // The value 0 is rejected because Enum.TryParse also accepts numeric strings such as
            // "0". Names are matched case-sensitively.
            if (!Enum.TryParse(preprocessor.Preprocess(platformAttrib.Value), out platform) || platform == 0)
                throw new InvalidDataException("Invalid platform: " + platformAttrib.Value);

            // Every accepted platform currently builds a Windows manifest. The parsed value only
            // serves as a check.
            return new WindowsManifest_v1(manifestErrors, product, fragments, options);
        }

        /// <summary>
        /// Loads the specified manifests with the specified options.
        /// </summary>
        /// <param name="manifestPaths">
        /// Paths to the manifests to load. The root document of each manifest will
        /// be combined into a list.
        /// </param>
        /// <param name="options">
        /// The options to use when loading the manifests.
        /// </param>
        /// <exception cref="ManifestException">
        /// This exception will be thrown if there are any multiple product declarations.
        /// </exception>
        public static IPlatformManifest Load(IEnumerable<string> manifestPaths, ManifestOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            List<XDocument> products = new List<XDocument>();

            // Each file is closed before the next one opens. A missing path throws, and the
            // remaining files are not read.
            foreach (string path in manifestPaths)
            {
                using (FileStream source = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    products.Add(XDocument.Load(source));
                }
            }

            // Document order is kept, so fragments are merged in the order their paths were given.
            return Load(products, options);
        }

        /// <summary>
        /// Loads the specified manifests with the specified options.
        /// </summary>
        /// <param name="manifests">
        /// The manifests to load. Will be combined into a list.
        /// </param>
        /// <param name="options">
        /// The options to use when loading the manifests.
        /// </param>
        /// <exception cref="ManifestException">
        /// This exception will be thrown if there are any multiple product declarations.
        /// </exception>
        public static IPlatformManifest Load(IEnumerable<XDocument> manifests, ManifestOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            List<XDocument> fragments = new List<XDocument>();
            XDocument product = null;

            foreach (var doc in manifests)
            {
                // Only the local name is compared, so a root in any XML namespace is accepted. A
                // second Product aborts the whole load.
                if (doc.Root.Name.LocalName == RootProductNode)
                    if (product == null)
                        product = doc;
                    else
                        throw new ManifestException("Multiple product declarations.");
                else if (doc.Root.Name.LocalName == RootFragmentNode)
                    fragments.Add(doc);
                else
                    throw new ManifestException(string.Format("Unrecognized manifest with root '{0}'.", doc.Root.Name.LocalName));
            }

            // One list gathers every problem found while building, instead of stopping at the
            // first one.
            List<ManifestError> manifestErrors = new List<ManifestError>();
            return Load(product, fragments, manifestErrors, options);
        }

        static IPlatformManifest Load(XDocument product, IEnumerable<XDocument> fragments, List<ManifestError> manifestErrors, ManifestOptions options)
        {
            return Create(manifestErrors, product, fragments, options);
        }
    }
}

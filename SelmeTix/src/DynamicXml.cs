using System;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace SelmeTix
{
    /// <summary>
    /// Dynamic Xml Class
    ///  * Does not validate Xml structure
    /// </summary>
    public class DynamicXml : DynamicObject
    {
        /// <summary>
        /// Root Xml Node
        /// </summary>
        private XElement m_root;

        /// <summary>
        /// Constructor (private)
        /// </summary>
        /// <param name="root">Xml Root Node</param>
        private DynamicXml(XElement root)
        {
            this.m_root = root;
        }


        /// <summary>
        /// Constructor (public)
        ///  * Flattens XDocument
        /// </summary>
        /// <param name="xmlString">Xml String</param>
        /// <returns></returns>
        public static DynamicXml Parse(string xmlString)
        {
            return new DynamicXml(XDocument.Parse(xmlString).Root);
        }

        /// <summary>
        /// Constructor (public)
        ///  * Flattens XDocument
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns></returns>
        public static DynamicXml Load(string filename)
        {
            return new DynamicXml(XDocument.Load(filename).Root);
        }

        /// <summary>
        /// Try to get a member
        /// </summary>
        /// <param name="binder">Get Member Binder</param>
        /// <param name="result">Dynamic Xml</param>
        /// <returns>Returns Bool on Success</returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = null;

            // get root attribute
            var attribute = m_root.Attribute(binder.Name);
            // Attributes win over child elements with the same name.
            if (attribute != null)
            {
                result = attribute.Value;
                return true;
            }

            // get multiple child nodes
            var elements = m_root.Elements(binder.Name);
            // Two or more children of that name come back as a list of DynamicXml, even when they
            // are leaves.
            if (elements.Count() > 1)
            {
                result = elements.Select(n => new DynamicXml(n)).ToList();
                return true;
            }

            // get a single node
            var element = m_root.Element(binder.Name);
            if (element != null)
            {
                // A single child with no children of its own gives its text, otherwise a wrapped
                // DynamicXml.
                if (element.HasElements)
                {
                    result = new DynamicXml(element);
                }
                else
                {
                    result = element.Value;
                }

                return true;
            }

            // An unknown name still succeeds and gives null, so a missing member never throws at
            // the call site.
            return true;
        }
    }
}

/*
 * Parses the Windows flavour of an installation manifest, adding registry entries, registry-search
 * variables, shortcuts and service install/control actions to the generic platform manifest. The
 * constructor passes the product document and fragments to the base LoadProduct. The protected
 * overrides below are the hooks for Windows-specific elements: each one recognises its own element
 * names and hands everything else back to the base implementation. Attribute values are read one
 * at a time, mostly through Preprocess. Every problem is appended to the shared m_manifestErrors
 * list instead of being thrown, so parsing goes on and all errors are reported together. Shortcut
 * IDs are also registered in the inherited named-object and variable tables.
 */
using SelmeTix.Installation.Actions.Windows;
using SelmeTix.Installation.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Manifest for windows
    /// </summary>
    public class WindowsManifest_v1 : PlatformManifest_v1<WindowsProductEntry>
    {
        /// <summary>
        /// Built once from Path.GetInvalidFileNameChars so ParseShortcut can test each character of
        /// a shortcut Name with a set lookup; the contents of the set depend on the platform the
        /// code runs on.
        /// </summary>
        private static readonly HashSet<char> InvalidFileNameChars = new HashSet<char>(Path.GetInvalidFileNameChars());

        /// <summary>
        /// string RegistryName
        /// </summary>
        private const string RegistryName = "Registry";
        /// <summary>
        /// string ValueName
        /// </summary>
        private const string ValueName = "Value";
        /// <summary>
        /// const ValueNameName
        /// </summary>
        private const string ValueNameName = "ValueName";
        /// <summary>
        /// const string KeyName
        /// </summary>
        private const string KeyName = "Key";
        /// <summary>
        /// const string Is64BitName
        /// </summary>
        private const string Is64BitName = "Is64Bit";
        /// <summary>
        /// const string HiveName
        /// </summary>
        private const string HiveName = "Hive";

        /// <summary>
        /// Initializes a new instance of the WindowsManifest_v1 class.
        /// </summary>
        /// <param name="manifestErrors"> The manifest errors.</param>
        /// <param name="product">        The product.</param>
        /// <param name="fragments">      The fragments.</param>
        /// <param name="options">        Options for controlling the operation.</param>
        public WindowsManifest_v1(List<ManifestError> manifestErrors, XDocument product, IEnumerable<XDocument> fragments, ManifestOptions options) : base(manifestErrors, options)
        {
            // LoadProduct is called from the constructor, so the overrides in this class run
            // before any constructor body of a further subclass; they can rely only on what the
            // base constructor has already received, the error list and the options.
            this.LoadProduct(product.Root, fragments);
        }

        /// <summary>
        /// Creates product entry
        /// </summary>
        /// <param name="engineVersion">Version of the engine.</param>
        /// <returns>
        /// The new product entry
        /// </returns>
        protected override WindowsProductEntry CreateProductEntry(int engineVersion)
        {
            // Supplies the Windows-specific product entry type; only the engine version is set
            // here.
            return new WindowsProductEntry() { EngineVersion = engineVersion };
        }

        /// <summary>
        /// Parse the component element
        /// </summary>
        /// <param name="elem">     The element.</param>
        /// <param name="component">The component.</param>
        /// <returns>
        /// The component element entry
        /// </returns>
        protected override IManifestAction ParseComponentElement(XElement elem, ComponentEntry component)
        {
            // Dispatches on the local name only, so a ServiceControl element in any XML namespace
            // becomes a service-control action; every other component child goes to the generic
            // parser.
            switch (elem.Name.LocalName)
            {
                case "ServiceControl":
                    return ParseServiceControl(elem);
                default:
                    return base.ParseComponentElement(elem, component);
            }
        }

        /// <summary>
        /// Populate the predefined variable placeholders
        /// </summary>
        /// <param name="variables">The variables.</param>
        protected override void PopulatePredefinedVariablePlaceholders(Dictionary<string, IReadOnlyInstallationVariable> variables)
        {
            // Order matters: the base placeholders are added to the dictionary first, then the
            // Windows ones are added to the same dictionary.
            base.PopulatePredefinedVariablePlaceholders(variables);
            PredefinedWindowsVariables.CreatePredefinedVariablePlaceholders(variables);
        }

        /// <summary>
        /// Loads a registry
        /// </summary>
        /// <param name="registry">The registry XML element to parse.</param>
        /// <returns>
        /// The registry entries.
        /// </returns>
        private List<RegistryEntry> LoadRegistry(XElement registry)
        {
            // Collects one RegistryEntry per valid child element. Faulty children are reported by
            // ParseRegistry and skipped, so the list can be shorter than the number of children,
            // and it is empty for an empty element.
            List<RegistryEntry> result = new List<RegistryEntry>();

            // The registry container takes no attributes, so each attribute is reported as
            // unknown, but its children are still parsed.
            foreach (XAttribute attr in registry.Attributes())
            {
                m_manifestErrors.Add(new UnknownAttributeManifestError(attr));
            }

            foreach (XNode node in registry.Nodes().ExcludeComments())
            {
                // Only nodes for which ParseElement yields an element are parsed; comments were
                // already filtered out by ExcludeComments.
                if(ParseElement(node, out XElement elem))
                {
                    RegistryEntry regEntry = this.ParseRegistry(elem);
                    // ParseRegistry returns null when any attribute, child or required value was
                    // wrong, so a faulty entry is left out instead of being added half-built.
                    if (regEntry != null)
                    {
                        result.Add(regEntry);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parse registry
        /// </summary>
        /// <param name="elem">The registry XML element to parse.</param>
        /// <returns>
        /// The registry entries.
        /// </returns>
        protected virtual RegistryEntry ParseRegistry(XElement elem)
        {
            // Nullable locals tell an absent attribute apart from a present one; for hive and
            // is64Bit, null means the attribute was not given.
            string key = null;
            string value = null;
            string valueName = null;
            RegistryHive? hive = null;
            bool? is64Bit = null;

            // Set by any failure below; unlike the registry-search variable parser, a single
            // problem makes this method return null.
            bool problem = false;

            foreach (XAttribute attr in elem.Attributes())
            {
                string attrName = attr.Name.LocalName;
                switch (attrName)
                {
                    case HiveName:
                        {
                            // Enum.TryParse here accepts RegistryHive member names such as
                            // LocalMachine or CurrentUser (case-sensitive) and numeric strings;
                            // the short HKLM-style forms handled by ParseRegistryHive are not
                            // recognised for this element.
                            if (Enum.TryParse(Preprocess(elem, attr.Value), out RegistryHive registryHive))
                            {
                                hive = registryHive;
                            }
                            else
                            {
                                // The message quotes the raw attribute text, not the preprocessed
                                // value that failed to parse.
                                m_manifestErrors.Add(new ManifestError(elem, $"Failed to parse {HiveName} attribute for {RegistryName} element with value '{attr.Value}'."));
                                problem = true;
                            }
                        }
                        break;
                    case KeyName:
                        // Key, Value and ValueName are stored as preprocessed text with no checks
                        // at this point; only Key is later required to be non-blank.
                        key = Preprocess(elem, attr.Value);
                        break;
                    case ValueName:
                        value = Preprocess(elem, attr.Value);
                        break;
                    case ValueNameName:
                        valueName = Preprocess(elem, attr.Value);
                        break;
                    case Is64BitName:
                        {
                            if (bool.TryParse(Preprocess(elem, attr.Value), out bool bRes))
                            {
                                is64Bit = bRes;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Failed to parse {Is64BitName} attribute for {RegistryName} element with value '{attr.Value}'."));
                                problem = true;
                            }
                        }
                        break;
                    default:
                        // An unknown attribute rejects the whole entry, which is stricter than the
                        // other parsers in this class, where an unknown attribute is only logged.
                        problem = true;
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attr));
                        break;
                }
            }

            // Registry entries take no children: every child node is logged and rejects the entry.
            foreach (XNode node in elem.Nodes())
            {
                problem = true;
                m_manifestErrors.Add(new ManifestError(node));
            }

            // The required-value checks run after the attribute loop so that a missing key and a
            // missing hive are both reported, not just the first.
            if (string.IsNullOrWhiteSpace(key))
            {
                problem = true;
                m_manifestErrors.Add(new ManifestError(elem, "Registry entries must have a key."));
            }

            if (!hive.HasValue)
            {
                problem = true;
                m_manifestErrors.Add(new ManifestError(elem, "Registry entries must have a hive."));
            }


            // Value and ValueName default to empty strings when absent, so they are never null on
            // a returned entry; e.g. Hive="LocalMachine" Key="Software\X" with nothing else gives
            // Value "" and ValueName "".
            if (!problem)
            {
                RegistryEntry entry = new RegistryEntry() { Key = key, Hive = hive.Value, Value = value ?? "", ValueName = valueName ?? "" };
                // Is64Bit is assigned only when the attribute was given; otherwise the entry keeps
                // RegistryEntry's own default.
                if(is64Bit != null)
                {
                    entry.Is64Bit = is64Bit.Value;
                }

                return entry;
            }

            return null;
        }

        /// <summary>
        /// Creates a new file entry
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <returns>
        /// The new file entry
        /// </returns>
        protected override FileEntry CreateNewFileEntry(XElement elem)
        {
            // The element is not read here. Returning WindowsFileEntry matters because
            // ParseFileElement casts the entry to this type to attach its Shortcut and
            // ServiceInstall actions.
            return new WindowsFileEntry();
        }

        /// <summary>
        /// Parse the variable
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <returns>
        /// The parsed variable
        /// </returns>
        protected override VariableEntryBase ParseVariable(XElement elem)
        {
            // Compares the full XName, so, unlike ParseComponentElement, a RegistrySearchVariable
            // element in a non-empty namespace goes to the base parser.
            if (elem.Name == "RegistrySearchVariable")
            {
                return ParseRegistrySearchVariable(elem);
            }
            else
            {
                return base.ParseVariable(elem);
            }
        }

        /// <summary>
        /// Parse registry search variable
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <returns>
        /// The registry search variable
        /// </returns>
        private RegistrySearchVariableEntry ParseRegistrySearchVariable(XElement elem)
        {
            // Stays null only when the element name does not match. In every other case a variable
            // is returned even if errors were logged, so callers must check the error list rather
            // than rely on a null result.
            RegistrySearchVariableEntry variable = null;

            // A name mismatch logs an error and returns null without reading any attributes.
            if (elem.Name == "RegistrySearchVariable")
            {
                variable = new RegistrySearchVariableEntry();

                // The hive is held in a nullable local and copied onto the variable only after the
                // loop, once it is known to be valid.
                RegistryHive? hive = null;

                foreach (XAttribute attr in elem.Attributes())
                {
                    string attrName = attr.Name.LocalName;
                    switch (attrName)
                    {
                        case IDName:
                            variable.ID = Preprocess(elem, attr.Value);
                            break;
                        case "Win64":
                            {
                                // An invalid boolean is logged but leaves Win64 at its default,
                                // and parsing goes on.
                                if (bool.TryParse(Preprocess(elem, attr.Value), out bool win64))
                                {
                                    variable.Win64 = win64;
                                }
                                else
                                {
                                    m_manifestErrors.Add(new ManifestError(elem, "Attribute Win64 does not contain a valid boolean value."));
                                }
                            }
                            break;
                        case HiveName:
                            {
                                // Unlike ParseRegistry, this attribute uses the short forms HKCU,
                                // HKLM, HKCR and HKU in any letter case.
                                hive = ParseRegistryHive(Preprocess(elem, attr.Value));
                                if (!hive.HasValue)
                                {
                                    m_manifestErrors.Add(new ManifestError(elem, $"Attribute {HiveName} does not contain a valid registry hive value."));
                                }
                            }
                            break;
                        case KeyName:
                            variable.Key = Preprocess(elem, attr.Value);
                            break;
                        case ValueName:
                            variable.Value = Preprocess(elem, attr.Value);
                            break;
                        case "Result":
                            {
                                // Result must be a RegistrySearchVariableResultType member name or
                                // number; if parsing fails, the property keeps its default.
                                if (Enum.TryParse(Preprocess(elem, attr.Value), out RegistrySearchVariableResultType result))
                                {
                                    variable.Result = result;
                                }
                                else
                                {
                                    m_manifestErrors.Add(new ManifestError(elem, $"Failed to parse Result attribute for RegistrySearchVariable element with value '{attr.Value}'."));
                                }
                            }
                            break;
                        case "ExpandEnvironmentVariables":
                            {
                                if (bool.TryParse(Preprocess(elem, attr.Value), out bool expandEnv))
                                {
                                    variable.ExpandEnvironmentVariables = expandEnv;
                                }
                                else
                                {
                                    m_manifestErrors.Add(new ManifestError(elem, "Attribute ExpandEnvironmentVariables does not contain a valid boolean value."));
                                }
                            }
                            break;
                        default:
                            m_manifestErrors.Add(new UnknownAttributeManifestError(attr));
                            break;
                    }
                }

                // A missing Hive and an invalid Hive both end up here. An invalid one logs two
                // errors: e.g. Hive="HKXX" logs one error in the loop, when ParseRegistryHive
                // returns null, and a second one here.
                if (!hive.HasValue)
                {
                    m_manifestErrors.Add(new ManifestError(elem, "A RegistrySearchVariable must have a valid registry hive."));
                }
                else
                {
                    variable.Hive = hive.Value;
                }

                // The key is checked after preprocessing, so a value that preprocesses to blank
                // text is also rejected.
                if (string.IsNullOrWhiteSpace(variable.Key))
                {
                    m_manifestErrors.Add(new ManifestError(elem, "A RegistrySearchVariable must have a valid registry key."));
                }

                // No child elements are defined, so each child element is reported as
                // unrecognised; comments are skipped first.
                foreach (XNode node in elem.Nodes().ExcludeComments())
                {
                    // Parse the elements
                    if(ParseElement(node, out XElement element))
                    {
                        m_manifestErrors.Add(new UnknownElementManifestError(element, $"Unrecognized element '{element.Name}'."));
                    }
                }
            }
            else
            {
                m_manifestErrors.Add(new ManifestError(elem, $"Element '{elem.Name}' isn't a RegistrySearchVariable."));
            }

            // Callers receive the partly filled variable even after errors were logged.
            return variable;
        }

        /// <summary>
        /// Attempts to parse a Registy hive from a string
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>
        /// The hive if succesful otherwise null.
        /// </returns>
        private RegistryHive? ParseRegistryHive(string str)
        {
            // Null input gives null, the same result as an unknown name, so callers have a single
            // failure case to test.
            if (str == null)
                return null;

            // ToUpperInvariant makes the match case-insensitive without culture effects; e.g.
            // "hklm" becomes "HKLM" and maps to LocalMachine, while "HKEY_LOCAL_MACHINE" or "HKCC"
            // gives null.
            switch (str.ToUpperInvariant())
            {
                case "HKCU":
                    return RegistryHive.CurrentUser;
                case "HKLM":
                    return RegistryHive.LocalMachine;
                case "HKCR":
                    return RegistryHive.ClassesRoot;
                case "HKU":
                    return RegistryHive.Users;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Parse the file element
        /// </summary>
        /// <param name="elem"> The element.</param>
        /// <param name="entry">The entry.</param>
        protected override void ParseFileElement(XElement elem, FileEntry entry)
        {
            switch (elem.Name.LocalName)
            {
                case "Shortcut":
                    // The shortcut and service actions receive the owning file's ID wrapped as a
                    // variable reference, not a path: for a file entry with ID MainExe the
                    // interpolation yields "$(MainExe)".
                    ShortcutEntry shortcut = this.ParseShortcut(elem, $"{'$'}({entry.ID})");
                    // The cast below needs the entry to be a WindowsFileEntry, as created by
                    // CreateNewFileEntry; for any other FileEntry type the as-cast gives null and
                    // the Add call throws. ParseShortcut always returns an entry, even after
                    // logging errors, so the shortcut is attached regardless.
                    if (shortcut != null)
                    {
                        (entry as WindowsFileEntry).Actions.Add(shortcut);
                    }
                    break;
                case "ServiceInstall":
                    // Same pattern as shortcuts: ParseServiceInstall always returns an entry, so
                    // the service action is attached to the file even when errors were logged.
                    ServiceInstallEntry serviceInstall = this.ParseServiceInstall(elem, $"{'$'}({entry.ID})");
                    if (serviceInstall != null)
                    {
                        (entry as WindowsFileEntry).Actions.Add(serviceInstall);
                    }
                    break;
                default:
                    // Any other child of a file element is left to the generic parser.
                    base.ParseFileElement(elem, entry);
                    break;
            }
        }

        /// <summary>
        /// Parse shortcut
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="path">Full pathname of the file.</param>
        /// <returns>
        /// The shortcut entry
        /// </returns>
        private ShortcutEntry ParseShortcut(XElement elem, string path)
        {
            // Every attribute is optional inside the loop; the required ones (Directory, ID, Name)
            // are checked afterwards, so every gap is reported.
            string arguments = null;
            string description = null;
            string workingDirectory = null;
            ShortcutShowWindowCmd? showCmd = null;
            string directory = null;
            string id = null;
            string name = null;
            foreach (XAttribute attr in elem.Attributes())
            {
                string attrName = attr.Name.LocalName;
                switch (attrName)
                {
                    case "Arguments":
                        arguments = Preprocess(elem, attr.Value);
                        break;
                    case "Description":
                        description = Preprocess(elem, attr.Value);
                        break;
                    case "WorkingDirectory":
                        workingDirectory = Preprocess(elem, attr.Value);
                        break;
                    case "ShowCmd":
                        {
                            // ShowCmd must be a ShortcutShowWindowCmd member name or number; an
                            // invalid value is logged and treated as if the attribute were absent.
                            if (Enum.TryParse(Preprocess(elem, attr.Value), out ShortcutShowWindowCmd cmd))
                            {
                                showCmd = cmd;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid shortcut show command of '{attr.Value}'."));
                            }
                        }
                        break;
                    case DirectoryName:
                        directory = Preprocess(elem, attr.Value);
                        break;
                    case IDName:
                        id = Preprocess(elem, attr.Value);
                        break;
                    case NameName:
                        name = Preprocess(elem, attr.Value);
                        break;
                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attr));
                        break;
                }
            }

            // Parse elements
            foreach (XNode node in elem.Nodes().ExcludeComments())
            {
                if (ParseElement(node, out XElement element))
                {
                    // There aren't any known child elements for a shortcut element
                    m_manifestErrors.Add(new UnknownElementManifestError(element));
                }
            }

            // A missing Directory is logged, but the entry is still built, with an empty
            // Directory.
            if (string.IsNullOrWhiteSpace(directory))
            {
                m_manifestErrors.Add(new ManifestError(elem, $"Shortcut {id} must belong to a Directory."));
            }

            // Absent text attributes become empty strings, except Name, which may stay null.
            // ShowCmd falls back to the enum value 0 when the attribute is absent or invalid,
            // whichever member that value is.
            ShortcutEntry shortcutEntry = new ShortcutEntry()
            {
                Arguments = arguments ?? "",
                Description = description ?? "",
                WorkingDirectory = workingDirectory ?? "",
                ShowCmd = (ShortcutShowWindowCmd)(showCmd.HasValue ? (int)showCmd.Value : 0),
                Path = path,
                Directory = directory ?? "",
                ID = id ?? "",
                Name = name
            };

            // Blank IDs and duplicates are logged and not registered. The duplicate test uses the
            // shared named-object table, so the first object holding an ID keeps it, and a later
            // shortcut with the same ID is still returned and attached to its file.
            if (string.IsNullOrWhiteSpace(id))
            {
                m_manifestErrors.Add(new ManifestError(elem, "Shortcuts must contain a valid ID."));
            }
            else if (this.m_namedObjects.ContainsKey(id))
            {
                this.m_manifestErrors.Add(new ManifestError(elem, $"Shortcut has a duplicate ID of '{id}' ."));
            }
            else
            {
                // A registered shortcut is stored under the same ID in both the named-object table
                // and the variable table.
                this.m_namedObjects[id] = shortcutEntry;
                this.m_variables[id] = shortcutEntry;
            }

            // The name becomes the .lnk file name, so it is checked against the invalid file-name
            // characters.
            if (string.IsNullOrWhiteSpace(name))
            {
                m_manifestErrors.Add(new ManifestError(elem, "Shortcuts must contain a valid Name."));
            }
            else
            {
                // Stops at the first bad character, so a name with several gives a single error;
                // e.g. "A:B?" reports only ':'.
                foreach (char c in name)
                {
                    if (InvalidFileNameChars.Contains(c))
                    {
                        m_manifestErrors.Add(new ManifestError(elem, $"Shortcut Name's must not contain invalid file name characters because they are used as the name of the .lnk. Invalid character '{c}' in Name '{name}'."));
                        break;
                    }
                }
            }

            return shortcutEntry;
        }

        /// <summary>
        /// Parse service install
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="path">Full pathname of the file.</param>
        /// <returns>
        /// The service install entry
        /// </returns>
        private ServiceInstallEntry ParseServiceInstall(XElement elem, string path)
        {
            // Path is set at construction and the other fields come from attributes. Unlike the
            // shortcut parser, these values are stored as written, without Preprocess.
            ServiceInstallEntry service = new ServiceInstallEntry() { Path = path };

            // Type, Start and ErrorControl are collected in nullable locals so a missing value can
            // be told apart from a default and reported after the loop.
            ServiceType? serviceType = null;
            ServiceStartType? start = null;
            ServiceErrorControl? errorControl = null;

            foreach (XAttribute attr in elem.Attributes())
            {
                string attrName = attr.Name.LocalName;
                switch (attrName)
                {
                    case "ServiceName":
                        service.ServiceName = attr.Value;
                        break;
                    case "Arguments":
                        service.Arguments = attr.Value;
                        break;
                    case "DisplayName":
                        service.DisplayName = attr.Value;
                        break;
                    case "Description":
                        service.Description = attr.Value;
                        break;
                    case "Type":
                        {
                            // Enum.TryParse accepts member names (case-sensitive) and numeric
                            // strings; on failure the error is logged and the local stays null,
                            // which also triggers the missing-value error after the loop.
                            if (Enum.TryParse(attr.Value, out ServiceType res))
                            {
                                serviceType = res;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid service type '{attr.Value}'."));
                            }
                        }
                        break;
                    case "Start":
                        {
                            if (Enum.TryParse(attr.Value, out ServiceStartType res))
                            {
                                start = res;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid service start type '{attr.Value}'."));
                            }
                        }
                        break;
                    case "ErrorControl":
                        {
                            if (Enum.TryParse(attr.Value, out ServiceErrorControl res))
                            {
                                errorControl = res;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid service error control '{attr.Value}'."));
                            }
                        }
                        break;
                    case "Interactive":
                        {
                            // Interactive and Vital keep the entry's defaults when the attribute
                            // is absent or not a valid boolean.
                            if (bool.TryParse(attr.Value, out bool res))
                            {
                                service.Interactive = res;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid boolean value '{attr.Value}'."));
                            }
                        }
                        break;
                    case "Account":
                        service.Account = attr.Value;
                        break;
                    case "Password":
                        service.Password = attr.Value;
                        break;
                    case "LoadOrderGroup":
                        service.LoadOrderGroup = attr.Value;
                        break;
                    case "Vital":
                        {
                            if (bool.TryParse(attr.Value, out bool res))
                            {
                                service.Vital = res;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid boolean value '{attr.Value}'."));
                            }
                        }
                        break;
                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attr));
                        break;
                }
            }

            // Each of the three required enum values gets its own error when missing or invalid,
            // and is copied onto the entry only when valid.
            if (!serviceType.HasValue)
            {
                m_manifestErrors.Add(new ManifestError(elem, $"A service must have a valid {nameof(ServiceInstallEntry.Type)}."));
            }
            else
            {
                service.Type = serviceType.Value;
            }

            if (!start.HasValue)
            {
                m_manifestErrors.Add(new ManifestError(elem, $"A service must have a valid {nameof(ServiceInstallEntry.Start)}."));
            }
            else
            {
                service.Start = start.Value;
            }

            if (!errorControl.HasValue)
            {
                m_manifestErrors.Add(new ManifestError(elem, $"A service must have a valid {nameof(ServiceInstallEntry.ErrorControl)}."));
            }
            else
            {
                service.ErrorControl = errorControl.Value;
            }

            // DisplayName is required but, unlike ServiceName, is not checked for length or
            // characters.
            if (string.IsNullOrWhiteSpace(service.DisplayName))
            {
                m_manifestErrors.Add(new ManifestError(elem, $"A service must have a valid {nameof(ServiceInstallEntry.DisplayName)}."));
            }

            if (string.IsNullOrWhiteSpace(service.ServiceName))
            {
                m_manifestErrors.Add(new ManifestError(elem, $"A service must have a valid {nameof(ServiceInstallEntry.ServiceName)}."));
            }
            else
            {
                // The 256-character limit and the slash check both run, so one name can produce
                // two errors; e.g. a 300-character name containing '/' reports both.
                if (service.ServiceName.Length > 256)
                {
                    m_manifestErrors.Add(new ManifestError(elem, $"Service name '{nameof(ServiceInstallEntry.ServiceName)}' is too long - it must be 256 characters or less."));
                }

                // Backslash and forward slash are rejected; the loop stops at the first one found,
                // so only one character error is logged per name.
                foreach (char c in service.ServiceName)
                {
                    if (c == '\\' || c == '/')
                    {
                        m_manifestErrors.Add(new ManifestError(elem, $"Service name '{nameof(ServiceInstallEntry.ServiceName)}' contains an invalid character '{c}'."));
                        break;
                    }
                }
            }

            // Parse the elements
            foreach (XNode node in elem.Nodes().ExcludeComments())
            {
                // No child elements are defined for a service install, so every child element
                // found here is logged as unknown.
                if (ParseElement(node, out XElement element))
                {
                    // There aren't any known child elements for a service install element
                    m_manifestErrors.Add(new UnknownElementManifestError(element));
                }
            }

            // Returned even after errors, like the other action parsers in this class; problems
            // are reported only through the error list.
            return service;
        }

        /// <summary>
        /// Parse service control
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <returns>
        /// The service control entry
        /// </returns>
        private ServiceControlEntry ParseServiceControl(XElement elem)
        {
            // Start, Stop and Wait keep the entry's defaults unless the attributes are given;
            // ServiceName is checked only after the loop.
            ServiceControlEntry serviceControl = new ServiceControlEntry();

            foreach (XAttribute attr in elem.Attributes())
            {
                string attrName = attr.Name.LocalName;
                switch (attrName)
                {
                    case "ServiceName":
                        serviceControl.ServiceName = attr.Value;
                        break;
                    case "Start":
                        {
                            // Start and Stop share the ServiceControlSchedule enum; an unparseable
                            // value is logged and leaves the default in place.
                            if (Enum.TryParse(attr.Value, out ServiceControlSchedule r))
                            {
                                serviceControl.Start = r;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid value for {attrName} '{attr.Value}'."));
                            }
                        }
                        break;
                    case "Stop":
                        {
                            if (Enum.TryParse(attr.Value, out ServiceControlSchedule r))
                            {
                                serviceControl.Stop = r;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid value for {attrName} '{attr.Value}'."));
                            }
                        }
                        break;
                    case "Wait":
                        {
                            if (bool.TryParse(attr.Value, out bool r))
                            {
                                serviceControl.Wait = r;
                            }
                            else
                            {
                                m_manifestErrors.Add(new ManifestError(elem, $"Invalid boolean value '{attr.Value}'."));
                            }
                        }
                        break;
                    default:
                        m_manifestErrors.Add(new UnknownAttributeManifestError(attr));
                        break;
                }
            }

            // Same name rules as ParseServiceInstall: the name must be non-blank, at most 256
            // characters, and free of '\' and '/'.
            if (string.IsNullOrWhiteSpace(serviceControl.ServiceName))
            {
                m_manifestErrors.Add(new ManifestError(elem, $"A service must have a valid {nameof(ServiceControlEntry.ServiceName)}."));
            }
            else
            {
                if (serviceControl.ServiceName.Length > 256)
                {
                    m_manifestErrors.Add(new ManifestError(elem, $"Service name '{nameof(ServiceControlEntry.ServiceName)}' is too long - it must be 256 characters or less."));
                }

                foreach (char c in serviceControl.ServiceName)
                {
                    if (c == '\\' || c == '/')
                    {
                        m_manifestErrors.Add(new ManifestError(elem, $"Service name '{nameof(ServiceControlEntry.ServiceName)}' contains an invalid character '{c}'."));
                        break;
                    }
                }
            }

            // Check the schedules are valid
            if ((serviceControl.Start == serviceControl.Stop && serviceControl.Start != ServiceControlSchedule.Skip) || 
                (serviceControl.Start != ServiceControlSchedule.Skip && serviceControl.Stop == ServiceControlSchedule.Both) || 
                (serviceControl.Stop != ServiceControlSchedule.Skip && serviceControl.Start == ServiceControlSchedule.Both))
            {
                // Reached when the schedules overlap: Start and Stop are equal and not Skip, or
                // one of them is Both while the other is not Skip. E.g. Start=Both, Stop=Skip
                // passes; Start=Skip, Stop=Both passes; Start=Both, Stop=Both fails. The test
                // reads the final property values, so defaults take part when an attribute is
                // absent.
                m_manifestErrors.Add(new ManifestError(elem, $"You cannot both start and stop a service at the same time."));
            }

            // Parse the elements
            foreach (XNode node in elem.Nodes().ExcludeComments())
            {
                // A service control has no defined child elements, so each child element is logged
                // as unknown.
                if (ParseElement(node, out XElement element))
                {
                    // There aren't any known child elements for a service control element
                    m_manifestErrors.Add(new UnknownElementManifestError(element));
                }
            }

            // Returned even when errors were logged; callers learn of problems only through the
            // error list.
            return serviceControl;
        }
    }
}

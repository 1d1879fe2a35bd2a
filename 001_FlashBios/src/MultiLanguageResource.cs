/*
 * Looks up localized display strings in an XML document held by an XmlDataProvider that a WPF
 * element exposes as a resource, and points that provider at a per-culture language file. The
 * constructors only record the element, the root element name, the resource key, and the folder
 * and file names. LoadResource then sets the provider's Source. Each GetString overload later
 * queries the provider's loaded Document with an XPath built from the root, type and text names.
 * When anything is missing, a lookup gives back its key, or an empty string for the path-based
 * overload, so callers always get some text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using System.IO;

namespace FlashBios
{
    public class MultiLanguageResource : MultiLanguage
    {
        // for resource tag name
        private const string STR_NODE_ROOT_NAME = "Multilanguage";
        /// <summary>
        /// The three type node names that MessageType values map to in GetString; each becomes the
        /// second XPath step below the root element.
        /// </summary>
        private const string STR_MESSAGE_TYPE_GENERAL = "Message";
        private const string STR_MESSAGE_TYPE_ERROR = "ErrorMessage";
        private const string STR_MESSAGE_TYPE_MISCELLANY = "Miscellany";
        private const string STR_LANGUAGE_RESOURCE_NAME = "_xmlLanguage";

        /// <summary>
        /// The element whose resources are searched with FindResource for the provider; when it is
        /// null, every public method returns its fallback without touching resources.
        /// </summary>
        private FrameworkElement m_userControl;

        public MultiLanguageResource(FrameworkElement currentWindow)
        {
            InitData(currentWindow, STR_NODE_ROOT_NAME, STR_LANGUAGE_RESOURCE_NAME, STR_LANGUAGE_FOLDER_NAME, STR_LANGUAGE_FILE_NAME);
        }

        public MultiLanguageResource(FrameworkElement currentWindow, string rootElementName)
        {
            InitData(currentWindow, rootElementName, STR_LANGUAGE_RESOURCE_NAME, STR_LANGUAGE_FOLDER_NAME, STR_LANGUAGE_FILE_NAME);
        }


        public MultiLanguageResource(FrameworkElement currentWindow, string rootElementName, string xmlDataProviderResourceKey)
        {
            InitData(currentWindow, rootElementName, xmlDataProviderResourceKey, STR_LANGUAGE_FOLDER_NAME, STR_LANGUAGE_FILE_NAME);
        }

        #region Public property
        /// <summary>
        /// These four properties are read with .Length by the guards below, so they must not be
        /// null; an empty value makes the methods return their fallback.
        /// </summary>
        public string FileName
        {
            get;
            set;
        }
        public string FolderName
        {
            get;
            set;
        }
        public string RootElementName
        {
            get;
            set;
        }
        public string XmlDataProviderResourceKey
        {
            get;
            set;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Maps the message type to a type node and looks up RootElementName/type/textNodeName; for
        /// example Errors with "Error" reads "Multilanguage/ErrorMessage/Error" under the default
        /// root. textNodeName itself comes back when the element, root name or key is missing, when
        /// the type is none of the three handled ones, or when the node is absent or empty.
        /// textNodeName may contain '/', since it is placed into the XPath as is.
        /// </summary>
        public void GetString(MessageType messageType, string textNodeName, out string pDisplayText)
        {
            string szTypeNodeName = string.Empty;
            pDisplayText = textNodeName;

            if (m_userControl == null)
            {
                return;
            }

            if (RootElementName.Length == 0)
            {
                return;
            }

            if (textNodeName.Length == 0)
            {
                return;
            }

            //To confirm language resource contain type node name or not
            switch (messageType)
            {
                case MessageType.Notifications:
                    szTypeNodeName = STR_MESSAGE_TYPE_GENERAL;
                    break;

                case MessageType.Errors:
                    szTypeNodeName = STR_MESSAGE_TYPE_ERROR;
                    break;

                case MessageType.Miscellany:
                    szTypeNodeName = STR_MESSAGE_TYPE_MISCELLANY;
                    break;

                // An unhandled type leaves the type node name empty, so the check below returns
                // the key unchanged.
                default:
                    pDisplayText = textNodeName;
                    break;
            }

            if (szTypeNodeName.Length == 0)
            {
                return;
            }

            RetrieveStringFromResource(RootElementName, szTypeNodeName, textNodeName, out pDisplayText);
        }

        /// <summary>
        /// Uses defaultDisplayText only when the lookup gave back exactly the key. That covers
        /// every failure path above, and also a node whose text equals the key. A null or empty
        /// default leaves the lookup result as it is.
        /// </summary>
        public void GetString(MessageType messageType, string textNodeName, string defaultDisplayText, out string pDisplayText)
        {
            GetString(messageType, textNodeName, out pDisplayText);

            if (defaultDisplayText == null || defaultDisplayText.Length == 0)
            {
                return;
            }
            
            if (pDisplayText != textNodeName)
            {
                return;
            }

            pDisplayText = defaultDisplayText;
        }

        /// <summary>
        /// Splits textNodePath on '/': the first segment becomes the type node and the remaining
        /// segments are rejoined as the text node path, so "Message/Group/Title" reads
        /// RootElementName/Message/Group/Title. Unlike the overload above, an early exit leaves an
        /// empty string, and a path with no '/' is rejected.
        /// </summary>
        public void GetString(string textNodePath, out string pDisplayText)
        {
            string szRootNodeName = string.Empty;
            string szTypeNodeName = string.Empty;

            pDisplayText = szTypeNodeName;
            if (m_userControl == null)
            {
                return;
            }

            if (RootElementName.Length == 0)
            {
                return;
            }

            if (textNodePath.Length == 0)
            {
                return;
            }

            string [] nodeArray = textNodePath.Split(new char[]{'/'});
            if (nodeArray.Count() < 2)
            {
                return;
            }

            szRootNodeName = nodeArray[0];
            for (int index = 1; index < nodeArray.Count(); index++)
            {
                if (index == 1)
                {
                    szTypeNodeName = nodeArray[index];
                }
                else
                {
                    szTypeNodeName = szTypeNodeName + "/" + nodeArray[index];
                }
            }

            RetrieveStringFromResource(RootElementName, szRootNodeName, szTypeNodeName, out pDisplayText);
        }

        /// <summary>
        /// Falls back to the default whenever the result occurs anywhere inside textNodePath. A
        /// failed lookup returns the trailing part of the path, and an early exit returns an empty
        /// string, which IndexOf finds at position 0, so both take the default. A found text that
        /// happens to be a substring of the path takes it too.
        /// </summary>
        public void GetString(string textNodePath, string defaultDisplayText, out string pDisplayText)
        {
            GetString(textNodePath, out pDisplayText);

            if (defaultDisplayText == null || defaultDisplayText.Length == 0)
            {
                return;
            }
            
            if (textNodePath.IndexOf(pDisplayText) == -1)
            {
                return;
            }

            pDisplayText = defaultDisplayText;
        }

        /// <summary>
        /// Points the provider at the language file for the culture and reloads it. With
        /// bAsynchronous true, the Document can still be null when GetString runs, and lookups then
        /// return their keys. FindResource throws when the key is not found, and the cast throws if
        /// the resource is not an XmlDataProvider.
        /// </summary>
        public void LoadResource(string culture, bool bAsynchronous)
        {
            string szLanguageFilePath = string.Empty;

            if (m_userControl == null)
            {
                return;
            }

            if (XmlDataProviderResourceKey.Length == 0)
            {
                return;
            }

            if (FileName.Length == 0)
            {
                return;
            }

            if (FolderName.Length == 0)
            {
                return;
            }

            // A culture rejected here leaves the provider's current Source and Document as they
            // were.
            if (!ExamineLanguageSupport(culture))
            {
                return;
            }

            RetrieveLanguageFilePath(FolderName, culture, FileName, out szLanguageFilePath);

            XmlDataProvider xmlDataProvider = (XmlDataProvider)m_userControl.FindResource(XmlDataProviderResourceKey);
            // Source is assigned before Refresh so that the refresh loads the new file.
            xmlDataProvider.IsInitialLoadEnabled = true;
            xmlDataProvider.IsAsynchronous = bAsynchronous;
            xmlDataProvider.Source = new Uri(szLanguageFilePath, UriKind.RelativeOrAbsolute);
            xmlDataProvider.Refresh();
        }

        /// <summary>
        /// Runs the same guards and path construction as LoadResource but only tests the resulting
        /// path with File.Exists, without touching the provider; any failed guard reports false.
        /// </summary>
        public bool IsResourceFileExist(string culture)
        {
            bool bResult = false;
            string szLanguageFilePath = string.Empty;

            if (m_userControl == null)
            {
                return bResult;
            }

            if (XmlDataProviderResourceKey.Length == 0)
            {
                return bResult;
            }

            if (FileName.Length == 0)
            {
                return bResult;
            }

            if (FolderName.Length == 0)
            {
                return bResult;
            }

            if (!ExamineLanguageSupport(culture))
            {
                return bResult;
            }

            RetrieveLanguageFilePath(FolderName, culture, FileName, out szLanguageFilePath);

            bResult = File.Exists(szLanguageFilePath);
            return bResult;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shared by all constructors; FolderName and FileName start from the inherited constants
        /// unless they are changed later through the properties.
        /// </summary>
        private void InitData(FrameworkElement currentWindow, string rootElementName, string xmlDataProviderResourceKey, string languageFolderName, string languageFileName)
        {
            m_userControl = currentWindow;
            RootElementName = rootElementName;
            XmlDataProviderResourceKey = xmlDataProviderResourceKey;

            FolderName = languageFolderName;
            FileName = languageFileName;
        }

        /// <summary>
        /// Builds "root/type/text" and evaluates it with SelectSingleNode against the provider's
        /// document, taking the first match's InnerText. Any empty argument, a document not loaded
        /// yet, a missing node or an empty InnerText yields textNodeName.
        /// </summary>
        private void RetrieveStringFromResource(string rootNodeName, string typeNodeName, string textNodeName, out string pDisplayText)
        {
            string szNodeName = string.Empty;

            pDisplayText = textNodeName;

            if (rootNodeName.Length == 0)
            {
                return;
            }

            if (typeNodeName.Length == 0)
            {
                return;
            }

            if (textNodeName.Length == 0)
            {
                return;
            }

            if (XmlDataProviderResourceKey.Length == 0)
            {
                return;
            }

            XmlDataProvider xmlDataProvider = (XmlDataProvider)m_userControl.FindResource(XmlDataProviderResourceKey);
            if (xmlDataProvider.Document == null)
            {
                pDisplayText = textNodeName;
                return;
            }

            XmlDocument xmlDoc = xmlDataProvider.Document;
            // The XPath is relative to the document node, so rootNodeName must match the document
            // element for any node to be found.
            szNodeName = string.Format("{0}/{1}/{2}", rootNodeName, typeNodeName, textNodeName);
            XmlNode textNode = xmlDoc.SelectSingleNode(szNodeName);
            if (textNode == null)
            {
                pDisplayText = textNodeName;
                return;
            }

            pDisplayText = textNode.InnerText;

            if (pDisplayText.Length == 0)
            {
                pDisplayText = textNodeName;
            }
        }

        #endregion
    }
}

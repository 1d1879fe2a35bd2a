/*
 * Keeps two flags, a change flag and a save flag, in an XML file named nav.xml in the working
 * directory, using XmlSerializer on UnsavedChangesData. Each setter rewrites the whole file:
 * SetFlags writes both flags as given, SetChangeFlag always writes SaveFlag as false, and
 * SetSaveFlag first reads the stored ChangeFlag so it is kept. Readers return false for both flags
 * when the file is absent; a file that exists but cannot be parsed makes them throw. The path is
 * fixed when the object is built, so a later change of working directory does not move the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace FlashBios
{
    class UnsavedChanges
    {

        private const string XML_CONFIG_FILE_NAME = "nav.xml";

        private string m_filePath; 

        public UnsavedChanges()
        {
            m_filePath = string.Empty;

            // The working directory is read once here; the file lives wherever the process was
            // started from or last changed to before construction.
            string curPath = System.IO.Directory.GetCurrentDirectory();
            m_filePath = System.IO.Path.Combine(curPath, XML_CONFIG_FILE_NAME); 
        }

        public string FilePath 
        { 
            get
            {
                return m_filePath;
            }
        }
        public Boolean FileExists
        {
            get
            {
                bool bResult = false;

                if (FilePath.Length == 0)
                {
                    return bResult;
                }

                bResult = System.IO.File.Exists(FilePath);

                return bResult; 
            }
        }
        public void DeleteFile()
        {
            // Deleting a file that is not there is a no-op, so this can be called whatever the
            // current state.
            if (false == File.Exists(FilePath))
            {
            }
            else
            {
                File.Delete(FilePath);
            }
        }
        public void SetFlags(Boolean bDataChanges, Boolean bSaveChanges)
        {
            UnsavedChangesData
                       objUnsavedChangesData = new UnsavedChangesData();

            // An empty path raises FileNotFoundException instead of writing anywhere.
            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            try
            {
                objUnsavedChangesData.ChangeFlag = bDataChanges;
                objUnsavedChangesData.SaveFlag = bSaveChanges;

                XmlSerializer objXmlSerializer = new XmlSerializer(typeof(UnsavedChangesData));
                // StreamWriter creates the file or truncates an existing one, so the previous
                // contents are fully replaced.
                TextWriter objTextWriter = new StreamWriter(FilePath);

                objXmlSerializer.Serialize(objTextWriter, objUnsavedChangesData);
                objTextWriter.Close();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Same result as RetrieveFlags; both flags come back false when the file is missing.
        /// </summary>
        public void GetFlags(out Boolean bDataChanges, out Boolean bSaveChanges)
        {
            try
            {
                RetrieveFlags(out bDataChanges, out bSaveChanges);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void GetChangeFlag(out Boolean bDataChanges)
        {
            bDataChanges = false;

            // A missing file reads as "no changes" rather than as an error.
            if (FilePath.Length == 0)
            {
                return;
            }

            if (!File.Exists(FilePath))
            {
                return;
            }

            try
            {
                RetrieveChangeFlag(out bDataChanges);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void SetChangeFlag(Boolean bDataChanges)
        {
            UnsavedChangesData
                objUnsavedChangesData = new UnsavedChangesData();

            objUnsavedChangesData.ChangeFlag = bDataChanges;
            // Writing the change flag always resets the save flag; e.g. a file with SaveFlag true
            // becomes SaveFlag false after SetChangeFlag(true).
            objUnsavedChangesData.SaveFlag = false;

            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            try
            {
                XmlSerializer objXmlSerializer = new XmlSerializer(typeof(UnsavedChangesData));
                TextWriter objTextWriter = new StreamWriter(FilePath);

                objXmlSerializer.Serialize(objTextWriter, objUnsavedChangesData);
                objTextWriter.Close();
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void GetSaveFlag(out Boolean bSaveChanges)
        {
            // Defaults to false, which is also what a missing file gives.
            bSaveChanges = false;

            if (FilePath.Length == 0)
            {
                return;
            }

            if (!File.Exists(FilePath))
            {
                return;
            }

            try
            {
                RetrieveSaveFlag(out bSaveChanges);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void SetSaveFlag(Boolean bSaveChanges)
        {
            // Holds the stored change flag so it can be written back unchanged alongside the new
            // save flag.
            Boolean bDataChanges = false;

            UnsavedChangesData
                objUnsavedChangesData = new UnsavedChangesData();

            if (FilePath.Length == 0)
            {
                throw new FileNotFoundException();
            }

            try
            {
                // The read must come before the StreamWriter is opened: the writer truncates the
                // file, and reading afterwards would fail or lose the stored change flag.
                RetrieveChangeFlag(out bDataChanges);

                objUnsavedChangesData.ChangeFlag = bDataChanges;
                objUnsavedChangesData.SaveFlag = bSaveChanges;

                XmlSerializer objXmlSerializer = new XmlSerializer(typeof(UnsavedChangesData));
                TextWriter objTextWriter = new StreamWriter(FilePath);

                objXmlSerializer.Serialize(objTextWriter, objUnsavedChangesData);
                objTextWriter.Close();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public void RetrieveFlags(out Boolean bDataChanges, out Boolean bSaveChanges)
        {
            bDataChanges = false;
            bSaveChanges = false;

            // Both flags are already false, so an unset path or absent file returns that pair.
            if (FilePath.Length == 0)
            {
                return;
            }

            if (!File.Exists(FilePath))
            {
                return;
            }

            try
            {
                UnsavedChangesData
                    objUnsavedChangesData = new UnsavedChangesData();

                XmlSerializer objXmlSerializer = new XmlSerializer(typeof(UnsavedChangesData));
                using Stream objStream = new FileStream(FilePath, FileMode.Open);

                objUnsavedChangesData = (UnsavedChangesData)objXmlSerializer.Deserialize(objStream);
                // The stream is closed here and disposed again at the end of the method, so the
                // file is released before any writer reopens it.
                objStream.Close();

                bDataChanges = objUnsavedChangesData.ChangeFlag;
                bSaveChanges = objUnsavedChangesData.SaveFlag;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void RetrieveChangeFlag(out Boolean bDataChanges)
        {
            // RetrieveChangeFlag reads the whole file but returns only ChangeFlag; SetSaveFlag
            // relies on it to keep that flag.
            bDataChanges = false;

            if (FilePath.Length == 0)
            {
                return;
            }

            if (!File.Exists(FilePath))
            {
                return;
            }

            try
            {
                UnsavedChangesData
                    objUnsavedChangesData = new UnsavedChangesData();

                XmlSerializer objXmlSerializer = new XmlSerializer(typeof(UnsavedChangesData));
                using Stream objStream = new FileStream(FilePath, FileMode.Open);

                objUnsavedChangesData = (UnsavedChangesData)objXmlSerializer.Deserialize(objStream);
                objStream.Close();

                bDataChanges = objUnsavedChangesData.ChangeFlag;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public void RetrieveSaveFlag(out Boolean bSaveChanges)
        {
            // Returns only SaveFlag from a full deserialization of the file.
            bSaveChanges = false;

            if (FilePath.Length == 0)
            {
                return;
            }

            if (!File.Exists(FilePath))
            {
                return;
            }

            try
            {
                UnsavedChangesData
                    objUnsavedChangesData = new UnsavedChangesData();

                XmlSerializer objXmlSerializer = new XmlSerializer(typeof(UnsavedChangesData));
                using Stream objStream = new FileStream(FilePath, FileMode.Open);

                objUnsavedChangesData = (UnsavedChangesData)objXmlSerializer.Deserialize(objStream);
                objStream.Close();

                bSaveChanges = objUnsavedChangesData.SaveFlag;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// XmlSerializer needs a public type with a public parameterless constructor; each public
    /// property is written as an element named after it.
    /// </summary>
    public class UnsavedChangesData
    {
        public bool ChangeFlag { get; set; }
        public bool SaveFlag { get; set; }

        public UnsavedChangesData()
        {
        }
    }
}

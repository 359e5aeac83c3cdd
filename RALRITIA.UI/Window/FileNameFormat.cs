/*
 * Holds a file-name template in which the two named placeholders become numbered slots, and stores
 * it through the shared settings instance. The constructor loads the stored template.
 * RefreshFormat rewrites raw text into the numbered form. Save writes the current template back
 * and saves the settings.
 */
using System;

namespace RALRITIA.UI.Window
{
    public class FileNameFormat
    {
        /// <summary>
        /// RefreshFormat loops over indices 0 to VAR_NUM - 1, so this count must match the indices
        /// GetVarName accepts, or that loop throws.
        /// </summary>
        public const int VAR_NUM = 2;

        private string _fileNameFormat;

        public string Format
        {
            get { return _fileNameFormat; }
        }

        public FileNameFormat()
        {
            _fileNameFormat = Entity.NBSettings.Instance.FileNameFormat;
        }

        /// <summary>
        /// Only indices 0 and 1 have names; any other index throws.
        /// </summary>
        public string GetVarName(int varIndex)
        {
            if (varIndex == 0)
            {
                return "图号";
            }
            else if (varIndex == 1)
            {
                return "图名";
            }
            else
            {
                throw new ArgumentOutOfRangeException("Invalid var index.");
            }
        }

        /// <summary>
        /// Inverse of GetVarName; any name other than the two throws.
        /// </summary>
        public int GetVarIndex(string varName)
        {
            if (varName == "图号")
            {
                return 0;
            }
            else if (varName == "图名")
            {
                return 1;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Invalid var name.");
            }
        }

        public void Save()
        {
            Entity.NBSettings.Instance.FileNameFormat = _fileNameFormat;
            Entity.NBSettings.Instance.Save();
        }

        public void RefreshFormat(string rawText)
        {
            string format = rawText;
            for (int i = 0; i < FileNameFormat.VAR_NUM; i++)
            {
                string varName = GetVarName(i);
                // Example: "{图号}-{图名}" becomes "{0}-{1}"; other braced text is left unchanged.
                format = format.Replace("{" + varName + "}", "{" + i + "}");
            }
            _fileNameFormat = format;
        }
    }
}

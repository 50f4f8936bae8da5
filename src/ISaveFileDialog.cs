using System;
using Microsoft.Win32;

namespace NationalInstruments.xnetIpStackInfo
{
    ///<summary>
    /// Defines file export options for the current user
    ///</summary>
    public interface ISaveFileDialog
    {
        /// <summary>
        /// Get information on the file the current user would like to export to from an open file dialog.
        /// </summary>
        /// <returns>The current user's selected target path.</returns>
        string GetPath();
    }

    ///<summary>
    /// Concrete implementation of ISaveFileDialog that allows the current user to save IP
    /// stack info to a local file
    ///</summary>
    public class IpStackSaveFileDialog : ISaveFileDialog
    {
        /// <summary>
        /// Launch a save file dialog for IP stack info the current user would like to export.
        /// </summary>
        /// <returns>The current user's selected target path.</returns>
        public String GetPath()
        {
            // The default name carries a second-resolution timestamp, so repeated exports seldom
            // collide, e.g. xnetIpStackInfo-2024-01-31-135502.
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = $"xnetIpStackInfo-{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}",
                Filter = $"{Properties.Strings.FileType_Text} (*.txt)|*.txt|{Properties.Strings.FileType_Json} (*.json)|*.json"
            };

            // ShowDialog returns a nullable bool; both cancel and null count as no choice.
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            // Null means the user cancelled; ExportDataToFile then writes nothing.
            return null;
        }
    }
}

using System.Collections.Generic;
using System.Windows;

namespace NationalInstruments.xnetIpStackInfo
{
    ///<summary>
    /// Interface for displaying error messages to users
    ///</summary>
    public interface IErrorHandler
    {
        /// <summary>
        /// Displays an error window to the user containing a custom error message.
        /// </summary>
        /// <param name="message">The error message to display to the user.</param>
        void DisplayErrorMessage(string message);

        /// <summary>
        /// Displays an error window to the user containing an error with a known SystemApi error code
        /// and an internally-defined error description based on the error code.
        /// </summary>
        /// <param name="errorCode">The error code associated with a pre-defined error
        /// that will be passed to the SystemApi.</param>
        void DisplayErrorMessageSysApi(int errorCode);
    }

    ///<summary>
    /// Defines methods for handling errors when they arise and displaying them to users
    ///</summary>
    public class IpStackErrorHandler : IErrorHandler
    {
        /// <summary>
        /// A collection of error codes and descriptions that can be encountered from the SystemApi
        /// during execution.
        /// </summary>
        private static readonly Dictionary<int, string> SysApiErrorDescriptions = new Dictionary<int, string>()
        {
            {-2147220598, Properties.Strings.SysApi_INV_LOGIN_CREDENTIALS},
            {-2147220621, Properties.Strings.SysApi_URI_TARGET_NOT_EXIST}
        };

        /// <summary>
        /// Displays an error window to the user containing a custom error message.
        /// </summary>
        /// <param name="message">The error message to display to the user.</param>
        public void DisplayErrorMessage(string message)
        {
            // MessageBox.Show blocks until the user closes the window, so callers wait for the
            // user.
            MessageBox.Show(message, Properties.Strings.MessageBox_ErrorTitle,
                            MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Displays an error window to the user containing an error with a known SystemApi error code
        /// and an internally-defined error description based on the error code.
        /// </summary>
        /// <param name="errorCode">The error code associated with a pre-defined error
        /// that will be passed to the SystemApi.</param>
        public void DisplayErrorMessageSysApi(int errorCode)
        {
            // The code prints as unsigned hexadecimal, so a negative code appears as its 32-bit
            // two's complement, for example -1 shown as 0xFFFFFFFF.
            string message = $"{Properties.Strings.MessageBox_ErrorCode}: 0x{errorCode:X}\n";
            // Codes missing from the table leave descriptionStr null, so the message shows only
            // the code line.
            SysApiErrorDescriptions.TryGetValue(errorCode, out string descriptionStr);

            if (descriptionStr != null)
            {
                message += descriptionStr;
            }

            DisplayErrorMessage(message);
        }
    }
}

using Microsoft.Win32;
using Newtonsoft.Json;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.xnetIpStackInfo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NationalInstruments.xnetIpStackInfo
{
    public class IpStackInfoViewModel : INotifyPropertyChanged
    {
        #region Private Fields
        private ISysApiHelper _sysApiHelper;
        private IErrorHandler _errorHandler;
        private bool _canBeginShowIpStackInfo;
        private string _ipStackInfoStrJson;
        private string _ipStackInfoStrText;
        private List<IpStack> _ipStackInfo;
        private string _lastRefreshed;
        private bool _showIpStackTree;
        private bool _showNoIpStackMessage;
        #endregion

        #region Public Properties
        public string Target { get; set; }
        public string Username { get; set; }

        // Use CanBeginShowIpStackInfo to prevent overlapping IP stacks info calls. For example, not allow
        // another show stack info call to occur if there's still one in progress.
        public bool CanBeginShowIpStackInfo
        {
            get { return _canBeginShowIpStackInfo; }
            set
            {
                if (_canBeginShowIpStackInfo != value)
                {
                    _canBeginShowIpStackInfo = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public List<IpStack> IpStackInfo
        {
            get
            {
                // A null value yields a fresh empty list, so callers can read Count without a null
                // check.
                if (_ipStackInfo == null)
                {
                    return new List<IpStack>();
                }

                return _ipStackInfo;
            }
            set
            {
                if (_ipStackInfo != value)
                {
                    _ipStackInfo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        // Use ShowIpStackTree to show/hide IP stack tree on the UI.
        // This is useful in conjunction with ShowNoStackMessage to
        // inform the user that no IP stacks information was obtained.
        public bool ShowIpStackTree
        {
            get { return _showIpStackTree; }
            set
            {
                if (_showIpStackTree != value)
                {
                    _showIpStackTree = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool ShowNoIpStackMessage
        {
            get { return _showNoIpStackMessage; }
            set
            {
                if (_showNoIpStackMessage != value)
                {
                    _showNoIpStackMessage = value;
                    NotifyPropertyChanged();
                }
            }
        }

        // Use LastRefreshed for date/time info on the UI
        public string LastRefreshed
        {
            get { return _lastRefreshed; }
            set
            {
                if (_lastRefreshed != value)
                {
                    _lastRefreshed = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
        
        #region Constructors
        // Constructor called by executable
        public IpStackInfoViewModel()
        {
            _sysApiHelper = new IpStackSysApiHelper();
            _errorHandler = new IpStackErrorHandler();

            CanBeginShowIpStackInfo = true;
            LastRefreshed = Strings.LastRefreshed_Default;
            ShowIpStackTree = false;
            ShowNoIpStackMessage = false;
            IpStackInfo = new List<IpStack>();
        }

        // Constructor called by unit tests
        public IpStackInfoViewModel(ISysApiHelper sysApiHelper, IErrorHandler errorHandler): this()
        {
            // The defaults created by this() are replaced, so tests can substitute fakes for the
            // network and the message boxes.
            _sysApiHelper = sysApiHelper;
            _errorHandler = errorHandler;
        }
        #endregion

        public async Task<bool> RefreshIpStackInfo(string password)
        {
            // Prevent duplicate calls to the SystemApi
            CanBeginShowIpStackInfo = false;
            // Both views are hidden while loading and shown again in finally only when the new
            // data is valid.
            ShowIpStackTree = false;
            ShowNoIpStackMessage = false;
            bool isValidData = false;

            try
            {
                Tuple<string, string> ipStackInfo = await _sysApiHelper.GetIpStackInfo(Target, Username, password);
                _ipStackInfoStrJson = ipStackInfo.Item1;
                _ipStackInfoStrText = ipStackInfo.Item2;
                // A missing, empty or "null" document, or a null IpStacks, is reported as
                // incompatible data, the same as a malformed document that throws JsonException.
                IpStackInfo = JsonConvert.DeserializeObject<IpStackListWrapper>(_ipStackInfoStrJson ?? string.Empty)?.IpStacks ?? throw new JsonException();
                isValidData = true;
            }
            catch (IpStackInfoException e)
            {
                _errorHandler.DisplayErrorMessage(e.Message);
            }
            catch (SysApiException e)
            {
                // We need to handle exceptions in an appropriate way depending
                // on the error code being returned from the SysApi call if one occurs.
                _errorHandler.DisplayErrorMessageSysApi(e.ErrorCode);
            }
            catch (JsonException)
            {
                _errorHandler.DisplayErrorMessage(Strings.IpStacksInfoErr_DataNotCompatible);
            }
            finally
            {
                CanBeginShowIpStackInfo = true;
                // On failure IpStackInfo keeps the previous list, but isValidData keeps it hidden,
                // so stale stacks are never shown.
                ShowIpStackTree = (IpStackInfo.Count > 0) && isValidData;
                ShowNoIpStackMessage = ((IpStackInfo.Count == 0) && isValidData);
                // The timestamp updates on failure too, so it records the last attempt rather than
                // the last success.
                LastRefreshed = DateTime.Now.ToString();
            }

            // Always returns true, even when an error was shown; success is reflected only in the
            // view flags.
            return true;
        }

        /// <summary>
        /// Export data to a text or json file based on user selected file path and name
        /// </summary>
        /// <param name="saveFileDialog">
        /// The ISaveFileDialog file export method for IP stack info desired by the current user.
        /// </param>
        public void ExportDataToFile(ISaveFileDialog saveFileDialog)
        {
            // Export needs both formats from a completed refresh; before one, or if the target
            // returned either value as null, an error is shown.
            if (_ipStackInfoStrJson == null || _ipStackInfoStrText == null)
            {
                _errorHandler.DisplayErrorMessage(Strings.IpStacksInfoErr_ExportError);
                return;
            }

            string selectedFileName = saveFileDialog.GetPath();
            if (selectedFileName != null)
            {
                try
                {
                    // The extension decides the content, so a typed name without .txt or .json is
                    // rejected even if a filter was chosen.
                    switch (Path.GetExtension(selectedFileName).ToLower())
                    {
                        case ".json":
                            File.WriteAllText(selectedFileName, _ipStackInfoStrJson);
                            break;

                        case ".txt":
                            File.WriteAllText(selectedFileName, _ipStackInfoStrText);
                            break;

                        default:
                            throw new IpStackInfoException(Strings.IpStacksInfoErr_FormatNotSupported);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Access-denied errors raise UnauthorizedAccessException, which is not an
                    // IOException, so both are shown.
                    _errorHandler.DisplayErrorMessage(e.Message);
                }
                catch (IpStackInfoException e)
                {
                    _errorHandler.DisplayErrorMessage(e.Message);
                }
            }
        }

        #region INotifyPropertyChanged Members implementation
        /// <summary>
        /// General event used to notify that a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name of the property if the caller is actually a property and the caller name
        /// was not explicitly specified.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A null propertyName, or one from the caller's name through CallerMemberName, tells
            // WPF which binding to refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

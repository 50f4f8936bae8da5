/*
 * Tests drive the IP stack view model against the file-backed system API. Each test writes a
 * target file holding one device item whose attributes carry a JSON form and a text form of the
 * stack data, then refreshes with a password and checks the view model's tree, flags and exports.
 * A recording handler keeps plain messages apart from system API error codes, so a test can assert
 * each sequence in order. Export paths come from a dialog that returns a fixed path.
 */
using NationalInstruments.xnetIpStackInfo.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace NationalInstruments.xnetIpStackInfo.Tests
{
    public class IpStackInfoViewModelTests : IDisposable
    {
        /// <summary>
        /// Stack1 has no Vlans key, so refresh is expected to keep a stack whose JSON lists no
        /// VLANs.
        /// </summary>
        private const string TwoStacksJson = "{\"IpStacks\":[{\"StackName\":\"Stack0\",\"Vlans\":[{\"VlanName\":\"VLAN0\",\"Mtu\":1500,"
            + "\"Ipv4Addresses\":[{\"Address\":\"192.0.2.10\",\"Netmask\":\"255.255.255.0\",\"PrefixLength\":24}],"
            + "\"Ipv6Addresses\":[{\"Address\":\"2001:db8::10\",\"PrefixLength\":64}],"
            + "\"GatewayAddresses\":[{\"Address\":\"192.0.2.1\"}]}]},{\"StackName\":\"Stack1\"}]}";
        /// <summary>
        /// Export to a text file is expected to write this attribute value verbatim.
        /// </summary>
        private const string TwoStacksText = "Stack0\n  VLAN0 192.0.2.10/24\nStack1\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh target
        /// folder, which Dispose deletes again with its contents.
        /// </summary>
        private readonly string _targets = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly RecordingErrorHandler _errors = new RecordingErrorHandler();
        private readonly IpStackInfoViewModel _vm;

        public IpStackInfoViewModelTests()
        {
            Directory.CreateDirectory(_targets);
            // Login reads this variable each time it runs and looks for <Target>.json in that
            // folder, so it must be set before any refresh.
            Environment.SetEnvironmentVariable("SYSAPI_TARGETS", _targets);
            // Target and Username match the file that WriteTarget writes, so only the password
            // passed to RefreshIpStackInfo decides whether login succeeds.
            _vm = new IpStackInfoViewModel(new IpStackSysApiHelper(), _errors) { Target = "target", Username = "admin" };
        }

        public void Dispose()
        {
            Directory.Delete(_targets, true);
        }

        private void WriteTarget(string json, string driverProperty = "DriverProgName0")
        {
            // A search returns an item only if the item holds every criterion key with an equal
            // value, or any value for a wildcard criterion. Writing the driver value under another
            // property name makes the item fail any search on DriverProgName0, which the
            // XnetNotFound case below relies on.
            JObject item = new JObject { ["ItemIsDevice"] = true, ["SimulatedVirtual"] = false, [driverProperty] = "xnet" };
            // PopulateOrRefreshProperties copies values into the item's bag by these numeric ids,
            // one id for the JSON and one for the text.
            item["167882752"] = json;
            item["167886848"] = TwoStacksText;
            JObject target = new JObject { ["Username"] = "admin", ["Password"] = "secret", ["Items"] = new JArray(item) };
            File.WriteAllText(Path.Combine(_targets, "target.json"), target.ToString());
        }

        [Fact]
        public async Task Refresh_ShowsTheStacksWithTheirVlansAndAddresses()
        {
            WriteTarget(TwoStacksJson);

            await _vm.RefreshIpStackInfo("secret");

            Assert.Empty(_errors.Messages);
            Assert.Equal(new[] { "Stack0", "Stack1" }, _vm.IpStackInfo.ConvertAll(stack => stack.StackName));
            Vlan vlan = Assert.Single(_vm.IpStackInfo[0].Vlans);
            Assert.Equal(1500, vlan.Mtu);
            Assert.Equal(24, Assert.Single(vlan.Ipv4Addresses).PrefixLength);
            Assert.Equal("2001:db8::10", Assert.Single(vlan.Ipv6Addresses).Address);
            Assert.Equal("192.0.2.1", Assert.Single(vlan.GatewayAddresses).Address);
            Assert.True(_vm.ShowIpStackTree);
            Assert.False(_vm.ShowNoIpStackMessage);
            Assert.True(_vm.CanBeginShowIpStackInfo);
            Assert.NotEqual(Strings.LastRefreshed_Default, _vm.LastRefreshed);
        }

        [Fact]
        public async Task Refresh_WithNoStacks_ShowsTheNoStacksMessage()
        {
            WriteTarget("{\"IpStacks\":[]}");

            await _vm.RefreshIpStackInfo("secret");

            Assert.Empty(_errors.Messages);
            Assert.False(_vm.ShowIpStackTree);
            Assert.True(_vm.ShowNoIpStackMessage);
        }

        [Fact]
        public async Task Refresh_ErrorPaths_ShowTheirMessagesAndHideTheTree()
        {
            WriteTarget(TwoStacksJson);
            await _vm.RefreshIpStackInfo("secret");

            // A wrong password makes Login throw with the invalid-credentials code, and the tree
            // shown by the previous refresh must then be hidden.
            await _vm.RefreshIpStackInfo("wrong");
            Assert.False(_vm.ShowIpStackTree);
            // No unknown.json exists, so Login throws with the target-does-not-exist code.
            _vm.Target = "unknown";
            await _vm.RefreshIpStackInfo("secret");
            // System API failures reach DisplayErrorMessageSysApi with the exception's code, so
            // they appear in Codes and not in Messages.
            Assert.Equal(new[] { -2147220598, -2147220621 }, _errors.Codes);

            _vm.Target = "target";
            WriteTarget(TwoStacksJson, "OtherProperty");
            await _vm.RefreshIpStackInfo("secret");
            // An IpStacks object instead of an array, a JSON null value and an empty string must
            // each be reported as incompatible data.
            foreach (string json in new[] { "{\"IpStacks\":{}}", null, "" })
            {
                WriteTarget(json);
                await _vm.RefreshIpStackInfo("secret");
            }
            Assert.Equal(new[] { Strings.IpStacksInfoErr_XnetNotFound, Strings.IpStacksInfoErr_DataNotCompatible,
                Strings.IpStacksInfoErr_DataNotCompatible, Strings.IpStacksInfoErr_DataNotCompatible }, _errors.Messages);
            Assert.False(_vm.ShowIpStackTree);
            Assert.False(_vm.ShowNoIpStackMessage);
        }

        [Fact]
        public async Task Export_WritesTheJsonOrTheTextByExtension()
        {
            WriteTarget(TwoStacksJson);
            await _vm.RefreshIpStackInfo("secret");
            // The upper-case extension checks that the export format is chosen without regard to
            // case.
            string json = Path.Combine(_targets, "export.JSON");
            string text = Path.Combine(_targets, "export.txt");

            _vm.ExportDataToFile(new FixedPathDialog(json));
            _vm.ExportDataToFile(new FixedPathDialog(text));

            Assert.Empty(_errors.Messages);
            // The export must equal the attribute string character for character, with no
            // reformatting.
            Assert.Equal(TwoStacksJson, File.ReadAllText(json));
            Assert.Equal(TwoStacksText, File.ReadAllText(text));
        }

        [Fact]
        public async Task Export_ErrorPaths_WriteNothing()
        {
            string csv = Path.Combine(_targets, "export.csv");
            // Exporting before any refresh is expected to report ExportError.
            _vm.ExportDataToFile(new FixedPathDialog(csv));
            WriteTarget(TwoStacksJson);
            await _vm.RefreshIpStackInfo("secret");
            _vm.ExportDataToFile(new FixedPathDialog(csv));
            // A null path is expected to add no message, since the third message must name the
            // denied path.
            _vm.ExportDataToFile(new FixedPathDialog(null));
            // A directory named denied.json makes writing to that path fail.
            string denied = Directory.CreateDirectory(Path.Combine(_targets, "denied.json")).FullName;
            _vm.ExportDataToFile(new FixedPathDialog(denied));

            Assert.Equal(new[] { Strings.IpStacksInfoErr_ExportError, Strings.IpStacksInfoErr_FormatNotSupported }, _errors.Messages.GetRange(0, 2));
            Assert.Contains(denied, _errors.Messages[2]);
            // Only the target file remains, so no export wrote a file; GetFiles leaves out the
            // denied.json directory.
            Assert.Equal(new[] { "target.json" }, Array.ConvertAll(Directory.GetFiles(_targets), Path.GetFileName));
        }

        /// <summary>
        /// Kept apart so that tests can check plain messages and system API error codes each in
        /// their own order.
        /// </summary>
        private class RecordingErrorHandler : IErrorHandler
        {
            public List<string> Messages { get; } = new List<string>();
            public List<int> Codes { get; } = new List<int>();

            public void DisplayErrorMessage(string message)
            {
                Messages.Add(message);
            }

            public void DisplayErrorMessageSysApi(int errorCode)
            {
                Codes.Add(errorCode);
            }
        }

        /// <summary>
        /// Returns the same path on every call, including null.
        /// </summary>
        private class FixedPathDialog : ISaveFileDialog
        {
            private readonly string _path;

            public FixedPathDialog(string path)
            {
                _path = path;
            }

            public string GetPath()
            {
                return _path;
            }
        }
    }
}

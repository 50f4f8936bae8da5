using NationalInstruments.Internal.SystemApi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace NationalInstruments.xnetIpStackInfo
{
    ///<summary>
    /// Interface for retrieving IP stack info from getIpStacksInfo XNET system service
    ///</summary>
    public interface ISysApiHelper
    {
        /// <summary>
        /// Calls the getIpStacksInfo system service to obtain IP stack info on the connected target.
        /// </summary>
        /// <param name="hostname">IP address of target machine.</param>
        /// <param name="username">Username of target machine.</param>
        /// <param name="password">Password of target machine.</param>
        /// <returns>A Tuple of strings containing IP stack info as JSON and as ASCII text.</returns>
        Task<Tuple<string, string>> GetIpStackInfo(string hostname, string username, string password);
    }

    ///<summary>
    /// Defines SystemApi-specific operations for getting IP stacks info
    ///</summary>
    public class IpStackSysApiHelper : ISysApiHelper
    {
        /// <summary>
        /// System service property ID for getIpStacksInfo as single JSON-formatted string
        /// </summary>
        const int xnetSysApiPropertyId_ipStackInfoJson = 167882752;

        /// <summary>
        /// System service property ID for getIpStacksInfo as ASCII text
        /// </summary>
        const int xnetSysApiPropertyId_ipStackInfoText = 167886848;

        /// <summary>
        /// Calls the getIpStacksInfo system service to obtain IP stack info on hostname.
        /// </summary>
        /// <param name="hostname">IP address of target machine.</param>
        /// <param name="username">Username of target machine.</param>
        /// <param name="password">Password of target machine.</param>
        /// <returns>A Tuple of strings containing IP stack info as JSON and as ASCII text.</returns>
        public async Task<Tuple<string, string>> GetIpStackInfo(string hostname, string username, string password)
        {
            string infoJson = null;
            string infoText = null;

            // The login and property reads block, so they run on a worker thread to keep the UI
            // responsive; exceptions thrown inside surface at this await.
            await Task.Run(() =>
            {
                try
                {
                    // Login to target
                    SysFramework sysFw = new SysFramework(hostname);
                    // A failed login throws SysApiException, which is rethrown unchanged so the
                    // caller can show a message based on its error code.
                    sysFw.Login(username, password);

                    // Set up search criteria for system service.
                    // The properties being set are part of a "standard" getInfo type system service.
                    // The wildcard "*" value means "any value" will match these properties,
                    // effectively hiding driver system services that we don't want to retrieve info on.
                    PropertyBag searchCriteria = new PropertyBag();
                    // The third argument marks each criterion as a wildcard match, so only items
                    // that carry these properties are returned.
                    searchCriteria.SetProperty(AttributeTag.ItemIsDevice, true, true);
                    searchCriteria.SetProperty(AttributeTag.SimulatedVirtual, false, true);
                    searchCriteria.SetProperty(AttributeTag.DriverProgName0, "xnet", true);

                    // Only the first matching item is read; an empty result makes the index below
                    // throw ArgumentOutOfRangeException, which is reported as XNET not found.
                    List<PropertyBag> sysAttributesList = sysFw.SearchForItemsAndProperties(searchCriteria, FilterMode.AllAttributes);
                    // "PopulateOrRefreshProperties" populates the property bag results of "SearchForItemsAndProperties" above.
                    int[] searchAttributes = new int[]
                    {
                        // The JSON-formatted attribute must always be at index 0
                        xnetSysApiPropertyId_ipStackInfoJson,
                        // The ASCII text attribute must always be at index 1
                        xnetSysApiPropertyId_ipStackInfoText
                    };
                    // The order of searchAttributes matters: the reads below take index 0 as JSON
                    // and index 1 as text.
                    sysFw.PopulateOrRefreshProperties(sysAttributesList[0], searchAttributes);

                    // Now retrieve the property values after they have been set by PopulateOrRefreshProperties above
                    infoJson = (string)sysAttributesList[0].GetPropertyOrDefault(new AttributeTag(searchAttributes[0]), null);
                    // Either value is null if the property is absent; the view model treats a null
                    // as having no data to export.
                    infoText = (string)sysAttributesList[0].GetPropertyOrDefault(new AttributeTag(searchAttributes[1]), null);
                }
                catch (SysApiException)
                {
                    throw;
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Any ArgumentOutOfRangeException in this block, not only an empty search
                    // result, is reported with the XNET-not-found message.
                    throw new IpStackInfoException(Properties.Strings.IpStacksInfoErr_XnetNotFound);
                }
            });

            // Reached only when no exception escaped the worker; Item1 is the JSON and Item2 is
            // the text.
            return new Tuple<string, string>(infoJson, infoText);
        }
    }
}

/*
 * Plain data classes that mirror the IP stack JSON: IpStackListWrapper holds stacks, each IpStack
 * holds VLANs, and each Vlan holds its IPv4, IPv6 and gateway address lists. The view model
 * deserializes the JSON returned by the target into IpStackListWrapper with Json.NET and publishes
 * its IpStacks list for the UI.
 */
using NationalInstruments.xnetIpStackInfo.Properties;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NationalInstruments.xnetIpStackInfo
{
    public class IpAddress
    {
        public string Address { get; set; }
        public string Netmask { get; set; }
        public int PrefixLength { get; set; }
    }

    public class GatewayAddress
    {
        public string Address { get; set; }
    }

    public class Vlan
    {
        /// <summary>
        /// Lists start empty so a VLAN whose JSON omits an address array still has an empty list
        /// rather than null; an explicit JSON null still replaces it.
        /// </summary>
        public Vlan()
        {
            Ipv4Addresses = new List<IpAddress>();
            Ipv6Addresses = new List<IpAddress>();
            GatewayAddresses = new List<GatewayAddress>();
        }
        public string VlanName { get; set; }
        public string XnetInterfaceName { get; set; }
        public string MacAddress { get; set; }
        public int Mtu { get; set; }
        public int OperationalStatus { get; set; }
        public int IfIndex { get; set; }
        public List<IpAddress> Ipv4Addresses { get; set; }
        public List<IpAddress> Ipv6Addresses { get; set; }
        public List<GatewayAddress> GatewayAddresses { get; set; }
    }

    public class IpStack
    {
        public IpStack()
        {
            Vlans = new List<Vlan>();
        }
        public string StackName { get; set; }
        public List<Vlan> Vlans { get; set; }
    }

    public class IpStackListWrapper
    {
        public IpStackListWrapper()
        {
            IpStacks = new List<IpStack>();
        }
        public List<IpStack> IpStacks { get; set; }
    }
}

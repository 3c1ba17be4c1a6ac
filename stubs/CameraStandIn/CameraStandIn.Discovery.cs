// Part of the stand-in for a network camera (see CameraStandIn.cs): its WS-Discovery answer. A UDP listener on
// 127.0.0.1 answers each Probe whose Types and Scopes the camera has with a ProbeMatch built from its settings, as a
// camera answers the camera search's Probe (stubs/native/CameraDiscovery.c sends it to CAMERADISCOVERY_PROBE_ADDRESS):
//   Uuid    from its MAC ra02: 00000000-0000-1000-8000-<MAC in upper-case hex>
//   XAddrs  http://127.0.0.1:<its HTTP port>/onvif/device_service
//   Types   dn:NetworkVideoTransmitter
//   Scopes  onvif://www.onvif.org/name/Selnevel_<ra00>, …/hardware/<ra00> (ra00, the model, URL-encoded; none when
//           ra00 is empty) and …/Profile/Q/FactoryDefault when aa05 is 0, else …/Profile/Q/Operational
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Selnevel.Stubs
{
    public partial class CameraStandIn
    {
        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Addressing = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private static readonly XNamespace WsDiscovery = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        private static readonly XNamespace NetworkWsdl = "http://www.onvif.org/ver10/network/wsdl";
        private const string ScopePrefix = "onvif://www.onvif.org/";
        private UdpClient discovery;

        /// <summary>The UDP port where the camera answers WS-Discovery Probes (see StartDiscovery).</summary>
        public int DiscoveryPort { get; private set; }

        /// <summary>The camera's WS-Discovery endpoint: "urn:uuid:" and this, made from its MAC address (ra02).</summary>
        public string Uuid
        {
            get
            {
                string mac;
                Settings.TryGetValue("ra02", out mac);
                return "00000000-0000-1000-8000-" + (mac ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).ToUpperInvariant();
            }
        }

        /// <summary>Starts answering WS-Discovery Probes on 127.0.0.1 and the given UDP port (0: a free one, see DiscoveryPort).</summary>
        public void StartDiscovery(int port = 0)
        {
            discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            DiscoveryPort = ((IPEndPoint)discovery.Client.LocalEndPoint).Port;
            new Thread(AnswerProbes) { IsBackground = true }.Start();
        }

        private void AnswerProbes()
        {
            while (true)
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] message;
                try
                {
                    message = discovery.Receive(ref sender);
                }
                catch (Exception)
                {
                    return; // stopped (Dispose)
                }
                try
                {
                    byte[] answer;
                    lock (sync)
                    {
                        answer = ProbeMatches(XDocument.Parse(Encoding.UTF8.GetString(message)));
                    }
                    if (answer != null)
                    {
                        discovery.Send(answer, answer.Length, sender);
                    }
                }
                catch (Exception)
                {
                    // a message that is no XML is not answered
                }
            }
        }

        /// <summary>The ProbeMatches answering a Probe, or null for another message or a Probe for other types or scopes.</summary>
        private byte[] ProbeMatches(XDocument message)
        {
            XElement probe = message.Descendants(WsDiscovery + "Probe").FirstOrDefault();
            if (probe == null)
            {
                return null;
            }
            string model;
            Settings.TryGetValue("ra00", out model);
            model = Uri.EscapeDataString(model ?? string.Empty);
            string factoryDefault;
            Settings.TryGetValue("aa05", out factoryDefault);
            string[] scopes = new[] { ScopePrefix + "name/Selnevel_" + model, model.Length > 0 ? ScopePrefix + "hardware/" + model : null,
                                ScopePrefix + "Profile/Q/" + (factoryDefault == "0" ? "FactoryDefault" : "Operational") }.Where(scope => scope != null).ToArray();
            XName type = NetworkWsdl + "NetworkVideoTransmitter";

            // a type matches by its qualified name, a scope as a prefix of whole path segments (the Probe's default rule)
            XElement types = probe.Element(WsDiscovery + "Types"), wanted = probe.Element(WsDiscovery + "Scopes");
            if (!Words(types).All(name => QualifiedName(types, name) == type)
                || !Words(wanted).All(scope => scopes.Any(own => own == scope || own.StartsWith(scope.TrimEnd('/') + "/", StringComparison.Ordinal))))
            {
                return null;
            }
            XElement messageID = message.Descendants(Addressing + "MessageID").FirstOrDefault();
            var answer = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Addressing),
                new XAttribute(XNamespace.Xmlns + "d", WsDiscovery), new XAttribute(XNamespace.Xmlns + "dn", NetworkWsdl),
                new XElement(Soap + "Header",
                    new XElement(Addressing + "MessageID", "urn:uuid:" + Guid.NewGuid()),
                    new XElement(Addressing + "RelatesTo", messageID == null ? string.Empty : messageID.Value),
                    new XElement(Addressing + "To", Addressing.NamespaceName + "/role/anonymous"),
                    new XElement(Addressing + "Action", WsDiscovery.NamespaceName + "/ProbeMatches")),
                new XElement(Soap + "Body", new XElement(WsDiscovery + "ProbeMatches", new XElement(WsDiscovery + "ProbeMatch",
                    new XElement(Addressing + "EndpointReference", new XElement(Addressing + "Address", "urn:uuid:" + Uuid)),
                    new XElement(WsDiscovery + "Types", "dn:NetworkVideoTransmitter"),
                    new XElement(WsDiscovery + "Scopes", string.Join(" ", scopes)),
                    new XElement(WsDiscovery + "XAddrs", "http://127.0.0.1:" + Port + "/onvif/device_service"),
                    new XElement(WsDiscovery + "MetadataVersion", 1)))));
            return Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
        }

        private static string[] Words(XElement list)
        {
            return list == null ? new string[0] : list.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>A "prefix:local" name of a Probe's Types, with the namespace its prefix stands for there.</summary>
        private static XName QualifiedName(XElement where, string name)
        {
            int colon = name.IndexOf(':');
            XNamespace space = colon < 0 ? where.GetDefaultNamespace() : where.GetNamespaceOfPrefix(name.Substring(0, colon));
            return (space ?? XNamespace.None) + name.Substring(colon + 1);
        }
    }
}

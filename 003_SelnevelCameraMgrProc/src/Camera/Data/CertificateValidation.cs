/*
 * Records a camera address with its host name type and certificate status; IEquatable equality and
 * the hash code depend only on IPaddr, so two entries for the same address compare equal whatever
 * their status.
 */
using Selnevel.CameraMgrProc.Camera.Base;
using System;

namespace Selnevel.CameraMgrProc.Camera.Data
{
    public class CertificateValidation : IEquatable<CertificateValidation>
    {
        public UriHostNameType HostNameType { get; set; }
        public string IPaddr { get; set; }
        public CameraBase.CameraCertStatusType CameraCertStatus { get; set; }

        public CertificateValidation()
        {
            HostNameType = UriHostNameType.Unknown;
            IPaddr = string.Empty;
            CameraCertStatus = CameraBase.CameraCertStatusType.CertNormal;
        }
        public override int GetHashCode()
        {
            return this.IPaddr.GetHashCode();
        }
        bool IEquatable<CertificateValidation>.Equals(CertificateValidation cert)
        {
            return (IPaddr == cert.IPaddr);

        }
    }
}

// Stand-in for Mono's System.Net.ICertificatePolicy (.NET Framework only; gone from .NET Core), which KSSLPolicy implements.
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace System.Net
{
	public interface ICertificatePolicy
	{
		bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem);
	}
}

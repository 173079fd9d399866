/*
 * Certificate policy for .NET web requests that accepts a server certificate only when the
 * reported validation error code is 0; Load and Save do nothing.
 */
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace ValnoVia.Net.Base{
	public class KSSLPolicy : ICertificatePolicy
	{
		public KSSLPolicy ()
		{
		}
		
		
		public void Load(){
		}
		
		public void Save(int error,string thumbprint){
		}
		
		#region impl ICertificatePolicy
		public bool CheckValidationResult(ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
			WebRequest request, int error)
		{
			return error == 0;
		}
		#endregion
	}
}

/*
 * Holds a server name and port, taken from separate values or a "host:port" string; the pair
 * counts as valid only when the server is non-blank and the port positive.
 */
using UnityEngine;

namespace ValnoVia.Net{
	public class KSEndPoint {
		public KSEndPoint(string server,int port){
			Set(server,port);
		}
		
		public KSEndPoint(){
			
		}
		
		/// <summary>
		/// Only the first two colon-separated parts are used; with no colon the endpoint stays
		/// unset and invalid, and a non-numeric port makes int.Parse throw.
		/// </summary>
		public KSEndPoint(string hostport){
			string[] param = hostport.Split(':');
			if(param.Length >= 2){
				Set(param[0].Trim(),int.Parse(param[1]));
			}
		}
		
		public bool isValid {get;protected set;}
		public string server { get; protected set; } // IP: example "Public IP" or "Local IP"
		public int port { get; protected set; } // port example 8080

		public void Set(string server, int port)
		{
			this.server = server;
			this.port = port;
			isValid = (server != null && port > 0 && server.Trim().Length > 0);
		}
		
		/// <summary>
		/// Compares server and port only; ep must not be null.
		/// </summary>
		public bool Equal(KSEndPoint ep){
			return server == ep.server && port == ep.port;
		}
		
		public override string ToString ()
		{
			return  server + ":" + port;
		}
	}
}

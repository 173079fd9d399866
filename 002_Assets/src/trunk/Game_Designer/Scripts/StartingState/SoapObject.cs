/*
 * Builds and posts a SOAP request. ServiceNS goes into the envelope as raw attribute text, Service
 * names the body element, and each tree node becomes a nested element. RequestAsync is a Unity
 * coroutine: it polls the WWW until the request finishes or timeout seconds pass, then calls the
 * callback once with the text, the error or "timeout".
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// A SOAP 1.1 call: posts an envelope built from a parameter tree, hands the reply text (or the error) to the callback.
public class SoapObject
{
	public string SoapUrl;
	public string Service;
	public string ServiceNS;
	public string Details;

	public string BuildEnvelope(SimpleTree<DictionaryEntry> parameters)
	{
		var sb = new StringBuilder();
		sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" ")
			.Append(ServiceNS).Append("><soap:Body><").Append(Service).Append('>');
		// The root node's own value is never written; only its children become elements.
		foreach (var child in parameters.Children)
			AppendNode(sb, child);
		sb.Append("</").Append(Service).Append("></soap:Body></soap:Envelope>");
		return sb.ToString();
	}

	static void AppendNode(StringBuilder sb, SimpleTree<DictionaryEntry> node)
	{
		string name = (string)node.Value.Key;
		sb.Append('<').Append(name).Append('>');
		// A node with children writes only those children and ignores its own value; a leaf's
		// value is XML-escaped, and a null value gives an empty element.
		if (node.Children.Count > 0)
			foreach (var child in node.Children)
				AppendNode(sb, child);
		else if (node.Value.Value != null)
			sb.Append(System.Security.SecurityElement.Escape(node.Value.Value.ToString()));
		sb.Append("</").Append(name).Append('>');
	}

	private string SoapAction()
	{
		string attr = ServiceNS ?? "";
		int a = attr.IndexOfAny(new[] { '"', '\'' });
		int b = attr.LastIndexOfAny(new[] { '"', '\'' });
		// Takes the text between the first and last quote of ServiceNS, so xmlns:m="urn:x" with
		// Service "m:Login" gives "urn:x/Login".
		string ns = b > a ? attr.Substring(a + 1, b - a - 1) : "";
		if (ns.Length > 0 && !ns.EndsWith("/"))
			ns += "/";
		return "\"" + ns + Service.Substring(Service.IndexOf(':') + 1) + "\"";
	}

	public IEnumerator RequestAsync(SimpleTree<DictionaryEntry> parameters, System.Action<string> callback, int timeout)
	{
		float start = UnityEngine.Time.realtimeSinceStartup;
		var headers = new Dictionary<string, string>();
		headers["Content-Type"] = "text/xml; charset=utf-8";
		headers["SOAPAction"] = SoapAction();
		using (WWW www = new WWW(SoapUrl, Encoding.UTF8.GetBytes(BuildEnvelope(parameters)), headers))
		{
			while (!www.isDone && UnityEngine.Time.realtimeSinceStartup - start < timeout)
				yield return null;
			string reply = !www.isDone ? "timeout" : (string.IsNullOrEmpty(www.error) ? www.text : www.error);
			if (callback != null)
				callback(reply);
		}
	}
}

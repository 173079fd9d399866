using System.Collections;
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
		foreach (var child in parameters.Children)
			AppendNode(sb, child);
		sb.Append("</").Append(Service).Append("></soap:Body></soap:Envelope>");
		return sb.ToString();
	}

	static void AppendNode(StringBuilder sb, SimpleTree<DictionaryEntry> node)
	{
		string name = (string)node.Value.Key;
		sb.Append('<').Append(name).Append('>');
		if (node.Children.Count > 0)
			foreach (var child in node.Children)
				AppendNode(sb, child);
		else if (node.Value.Value != null)
			sb.Append(System.Security.SecurityElement.Escape(node.Value.Value.ToString()));
		sb.Append("</").Append(name).Append('>');
	}

	public IEnumerator RequestAsync(SimpleTree<DictionaryEntry> parameters, System.Action<string> callback, int timeout)
	{
		float start = UnityEngine.Time.realtimeSinceStartup;
		using (WWW www = new WWW(SoapUrl, Encoding.UTF8.GetBytes(BuildEnvelope(parameters))))
		{
			while (!www.isDone && UnityEngine.Time.realtimeSinceStartup - start < timeout)
				yield return null;
			string reply = !www.isDone ? "timeout" : (string.IsNullOrEmpty(www.error) ? www.text : www.error);
			if (callback != null)
				callback(reply);
		}
	}
}

using System.Collections.Generic;

// A value with child nodes (the parameter tree of a SOAP call).
public class SimpleTree<T>
{
	public class NodeList : List<SimpleTree<T>>
	{
		public SimpleTree<T> Add(T value)
		{
			var node = new SimpleTree<T>(value);
			base.Add(node);
			return node;
		}
	}

	public T Value;
	public NodeList Children = new NodeList();

	public SimpleTree(T value)
	{
		Value = value;
	}
}

/*
 * Builds and reads single-line XML-style tags by plain string concatenation. StartNode and EndNode
 * make opening and closing tags, optionally prefixed with tabs by Indent. NodeValue pulls out the
 * text between one named pair of tags.
 */
using System;

/// <summary>
/// for internal use only.
/// </summary>
public class VerySimpleXml
{
	/// <summary>
	/// Returns at least one tab, even when num is 0 or below. For num 3 the loop adds two more,
	/// giving three tabs.
	/// </summary>
	public static string Indent (int num)
	{
		string result="\t";
		for (int i=0;i<(num-1);i++) result+="\t";
		return result;
	}
			
	public static string StartNode (string nodeName)
	{
		return "<"+nodeName+">";
	}
 	
	public static string StartNode (string nodeName, int indent)
	{
		return Indent(indent) + StartNode(nodeName);
	}

	public static string EndNode (string nodeName)
	{
		return "</"+nodeName+">";	
	}
	
	public static string EndNode (string nodeName, int indent)
	{
		return Indent(indent) + EndNode(nodeName);	
	}
		
	public static string NodeValue (string line, string nodeName)
	{
		string startNode = StartNode(nodeName);
		string endNode = EndNode(nodeName);
		// Takes the text after the first opening tag up to the first closing tag. For example,
		// line "<a>5</a>" with name "a" gives s=3 and length 4-3=1, which yields "5".
		int s = line.IndexOf(startNode)+startNode.Length;
		string result = line.Substring(s, line.IndexOf(endNode) - s);
		return result;
	}
}

/*
 * Stand-in for Microsoft's mshtml COM interop assembly, which cannot be had here: it holds only the
 * member that the forms' SetItemValue uses, so that they compile. It does no work: under Mono
 * HtmlElement.DomElement throws NotSupportedException, so no object of this type is ever reached.
 */
namespace mshtml
{
	public interface IHTMLInputElement
	{
		string value { get; set; }
	}
}

// Stand-in for Internet Explorer's COM interop type mshtml.IHTMLEventObj (no registry serves it):
// only the members the Test Results Reader calls.
namespace mshtml
{
    public interface IHTMLEventObj
    {
        int button { get; }

        object returnValue { get; set; }
    }
}

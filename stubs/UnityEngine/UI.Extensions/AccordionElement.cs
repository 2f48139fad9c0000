// Stand-in for UnityEngine.UI.Extensions.AccordionElement: a Toggle of an accordion (no expanding is animated).
namespace UnityEngine.UI.Extensions
{
    public class AccordionElement : Toggle { }
}

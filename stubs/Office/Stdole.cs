// Stand-in for OLE's stdole.IPictureDisp, the picture type Office command bar buttons take.
namespace stdole
{
    /// <summary>
    /// An OLE picture. Nothing here makes one: Mono's AxHost cannot convert images to it.
    /// </summary>
    public interface IPictureDisp
    {
    }
}

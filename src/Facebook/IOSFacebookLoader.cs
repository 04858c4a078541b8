/*
 * Supplies an IOSFacebook component, obtained from FBComponentFactory with the AddNew option, as
 * the loader's Facebook implementation.
 */
namespace Facebook
{
    using FB;

    public class IOSFacebookLoader : CompiledFacebookLoader
    {
        protected override IFacebook fb
        {
            get
            {
                return FBComponentFactory.GetComponent<IOSFacebook>(IfNotExist.AddNew);
            }
        }
    }
}

/*
 * Returns the single static IAjaxService, which is built when the type is initialized and can be
 * replaced through the public field.
 */
using VALNOTRA.Ajax.Supplier;

namespace VALNOTRA.Ajax.Supplier
{
    public class AjaxServiceFactory
    {
        public static IAjaxService AjaxService = new AjaxService();

        public static IAjaxService GetIAjaxService()
        {
            return AjaxService;
        }
    }
}

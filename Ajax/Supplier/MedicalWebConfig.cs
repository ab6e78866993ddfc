/*
 * Exposes one shared, reassignable static string holding a web address.
 */
namespace VALNOTRA.Ajax.Supplier
{
    public class MedicalWebConfig
    {
        public static string AjaxMedicalPlanUrl = "http://health.baidu.com/biz/plan/getPlanList";
    }
}

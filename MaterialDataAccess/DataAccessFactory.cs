/*
 * Keeps one shared instance of each data-access implementation in public static fields, created
 * when the class is first used, and returns them through static getters, so every caller works
 * with the same objects.
 */
namespace VALNOTRA.MaterialDataAccess
{
    public class DataAccessFactory
    {
        /// <summary>
        /// These fields are public and writable, so assigning another implementation to one changes
        /// what its getter returns for all later callers.
        /// </summary>
        public static IUpdateMaterialDal UpdateMaterialDal = new UpdateMaterialDal();
        public static ISyncMaterialDal SyncMaterialDal = new SyncMaterialDal();
        public static IMaterialDal MaterialDal = new MaterialDal();
        public static ISystemDataDal SystemDataDal = new SystemDataDal();
        public static ITaskDal TaskDal = new TaskDal();
        public static ITaskLogDal TaskLogDal = new TaskLogDal();


        /// <summary>
        /// Each getter returns the field's current value and never creates a new instance.
        /// </summary>
        public static IUpdateMaterialDal GetIUpdateMaterialDal()
        {
            return DataAccessFactory.UpdateMaterialDal;
        }
        public static ISyncMaterialDal GetISyncMaterialDal()
        {
            return DataAccessFactory.SyncMaterialDal;
        }
        public static IMaterialDal GetIMaterialDal()
        {
            return DataAccessFactory.MaterialDal;
        }

        public static ISystemDataDal GetISystemDataDal()
        {
            return SystemDataDal;
        }

        public static ITaskDal GetITaskDal()
        {
            return TaskDal;
        }

        public static ITaskLogDal GetITaskLogDal()
        {
            return TaskLogDal;
        }
    }
}

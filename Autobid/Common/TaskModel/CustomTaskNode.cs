/*
 * Wraps either an account or an auto-bid task as one node of the task tree, so the tree can ask
 * any node for its ID, name, parent and icon without knowing which kind it holds. IsAccountNode is
 * fixed by whichever constructor is used and decides whether Account or Task backs each property;
 * the other reference stays null.
 */
namespace VALNOTRA.Autobid.Common.TaskModel
{
    /// <summary>
    /// 自定义节点
    /// </summary>
    public class CustomTaskNode
    {
        /// <summary>
        /// 是否账户类型的节点
        /// </summary>
        public bool IsAccountNode { get; private set; }

        /// <summary>
        /// SEM账户对象
        /// </summary>
        private VALNOTRAAccountData _account = null;

        /// <summary>
        /// SEM账户对象
        /// </summary>
        public VALNOTRAAccountData Account
        {
            get { return _account; }
        }

        /// <summary>
        /// SEM自动出价任务
        /// </summary>
        private AutoBidTask _task = null;

        /// <summary>
        /// SEM自动出价任务
        /// </summary>
        public AutoBidTask Task
        {
            get { return _task; }
        }

        /// <summary>
        /// 节点图标索引
        /// </summary>
        public int ImageIndex
        {
            get
            {
                // Icon choice: 0 for any account. For a task, 3 when stopped with a bid schedule
                // enabled, 1 when stopped without one, and 2 for every other status.
                if (IsAccountNode)
                {
                    return 0;
                }

                switch (Task.TaskStatus)
                {
                    case TaskModel.TaskStatus.Original:
                        {
                            if (Task.IsAutoBidScheduleEnabled)
                            {
                                return 3;
                            }

                            return 1;
                        }
                    default:
                        {
                            return 2;
                        }
                }
            }
        }

        /// <summary>
        /// 节点ID
        /// </summary>
        public long ID
        {
            get
            {
                // Reads Account.ID or Task.Id depending on the node kind. The other reference is
                // null, so the IsAccountNode check must come first.
                if (IsAccountNode)
                {
                    return Account.ID;
                }

                return Task.Id;
            }
        }

        /// <summary>
        /// 节点名
        /// </summary>
        public string Name
        {
            get
            {
                if (IsAccountNode)
                {
                    return Account.Name;
                }

                return Task.Name;
            }
            // Renaming only reaches tasks; assigning a name to an account node is silently
            // ignored.
            set
            {
                if (!IsAccountNode)
                {
                    Task.Name = value;
                }
            }
        }

        /// <summary>
        /// 父节点ID
        /// </summary>
        public long ParentID { get; private set; }

        /// <summary>
        /// 是否等待核对的选项
        /// </summary>
        public bool IsWaitingChckedUp { get; set; }

        /// <summary>
        /// 构造账户类型的节点
        /// </summary>
        /// <param name="parentId">父节点ID，账户类型的节点固定为0</param>
        /// <param name="account">账户对象</param>
        /// <param name="imageIndex">节点的图片索引</param>
        public CustomTaskNode(long parentId, VALNOTRAAccountData account, int imageIndex)
        {
            // IsAccountNode and ParentID have private setters, so a node's kind and parent are
            // fixed here for its lifetime.
            IsAccountNode = true;
            this._account = account;
            ParentID = parentId;
            IsWaitingChckedUp = false;
        }

        /// <summary>
        /// 构造关键词类型的节点
        /// </summary>
        /// <param name="parentId">父节点ID</param>
        /// <param name="task">自动出价任务</param>
        /// <param name="imageIndex">节点图片索引</param>
        public CustomTaskNode(long parentId, AutoBidTask task, int imageIndex)
        {
            // The task must be non-null: ImageIndex, ID and Name read it with no null check.
            IsAccountNode = false;
            this._task = task;
            ParentID = parentId;
            IsWaitingChckedUp = false;
        }
    }
}

namespace Brivono.RCPlus
{
    /// <summary>
    /// 有返回值的设备操作
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    public abstract class DeviceAction<TResult>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        protected DeviceAction()
        {
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="context"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public abstract TResult Execute(CommContext context, params object[] arguments);
    }

    /// <summary>
    /// 无返回值的设备操作
    /// </summary>
    public abstract class DeviceAction
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        protected DeviceAction()
        {
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="context"></param>
        /// <param name="arguments"></param>
        public abstract void Execute(CommContext context, params object[] arguments);
    }
}

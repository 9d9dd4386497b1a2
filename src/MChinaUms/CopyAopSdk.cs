namespace PaymentLib.MChinaUms
{
    /// <summary>
    /// 定义与HTTP资源交互的方式
    /// </summary>
    public enum HttpVerb
    {
        /// <summary>
        /// GET
        /// </summary>
        GET,
        /// <summary>
        /// POST 
        /// </summary>
        POST,
        /// <summary>
        /// HEAD
        /// </summary>
        HEAD,
        /// <summary>
        /// PUT
        /// </summary>
        PUT,
        /// <summary>
        /// DELETE
        /// </summary>
        DELETE 
    }

    /// <summary>
    /// 定义文件已存在时应执行的操作。
    /// </summary>
    public enum FileExistsAction {
        /// <summary>
        /// 覆盖现有文件。
        /// </summary>
        Overwrite,
        /// <summary>
        /// 将新数据附加到现有文件的末尾。
        /// </summary>
        Append,
        /// <summary>
        /// 不创建文件，取消此操作。
        /// </summary>
        Cancel
    }
}

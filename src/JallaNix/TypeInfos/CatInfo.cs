namespace JallaNix.TypeInfos
{
    public class CatInfo
    {
        /// <summary>
        /// Returns the name so that list controls show the category name.
        /// </summary>
        public override string ToString()
        {
            return this.CatName;
        }
        /// <summary>
        /// 类别ID
        /// </summary>
        public int CatId { get; set; } = 0;
        /// <summary>
        /// 类别名称
        /// </summary>
        public string CatName { get; set; } = "";
        /// <summary>
        /// 类别文件
        /// </summary>
        public string Url { get; set; } = "";
        /// <summary>
        /// 大类ID
        /// </summary>
        public int RootId { get; set; } = 0;
        /// <summary>
        /// 子类数量
        /// </summary>
        public int ChildCount { get; set; } = 0;
        /// <summary>
        /// 子类ID
        /// </summary>
        public string ArrChildId { get; set; } = "";
        /// <summary>
        /// 父类ID
        /// </summary>
        public int ParentId { get; set; } = 0;
    }
}

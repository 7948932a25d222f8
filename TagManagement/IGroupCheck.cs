namespace IGroupCheckInterface
{
    /// <summary>
    /// 付箋の所属グループの存在確認（TagManage.CheckFormat から呼ばれる）
    /// </summary>
    public interface IGroupCheck
    {
        /// <summary>グループ定義が無い所属IDであれば作成する</summary>
        void CheckGroupId(int groupId);
    }
}

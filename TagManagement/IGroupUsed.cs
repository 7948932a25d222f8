namespace TagManagement
{
    /// <summary>
    /// グループの使用確認（AppManage.RemoveGroupId から呼ばれる）
    /// </summary>
    public interface IGroupUsed
    {
        /// <summary>指定した所属の付箋があれば true</summary>
        bool IsGroupId(int groupId);
    }
}

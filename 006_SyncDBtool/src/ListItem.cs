namespace SyncDBtool
{
    /// <summary>
    /// 下拉列表项（DisplayMember = "Name"，ValueMember = "ID"）
    /// </summary>
    public class ListItem
    {
        public ListItem(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; set; }

        public string Name { get; set; }

        // comboSoftNames 未设 DisplayMember，显示的是 ToString()
        public override string ToString()
        {
            return Name;
        }
    }
}

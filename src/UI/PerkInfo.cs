/*
 * Plain data record for one perk: its text, its tree, branch and item slot, price or unlock text,
 * box colour, horizontal offset and up to two prerequisites. The constructor only copies each
 * argument into the matching field.
 */
namespace TALBETRA.UI
{
    class PerkInfo
    {
        public string BackColor;
        public int Tree;
        public int Branch;
        public int Item;
        public string Name = "";
        public string Description = "";
        public int Price = 0;
        public string Unlock = "";
        public int Requirement = -1;
        public int Requirement2 = -1;
        public float XOffset = 0f;

        public PerkInfo(string name, string description, int tree, int branch, int item, string unlock = "", int price = 0, string backColor = "", int requirement = -1, float xOffset = 0f, int requirement2 = -1)
        {
            Name = name;
            Description = description;
            Price = price;
            Requirement = requirement;
            Requirement2 = requirement2;
            Unlock = unlock;
            BackColor = backColor;
            Tree = tree;
            Branch = branch;
            Item = item;
            XOffset = xOffset;
        }
    }
}

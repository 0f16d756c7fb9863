/*
 * Holds a score entry with an ID, a name and a number.
 */
namespace TALBETRA.UI {
	class Score {
		public string Name;
		public int No;
		public int ID;

		public Score(int id, string name, int no) {
			ID = id;
			Name = name;
			No = no;
		}
	}
}

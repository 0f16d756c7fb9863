/*
 * Holds thirty-two on/off upgrade flags and lets callers set, query, count and serialize them
 * through a Lidgren NetBuffer. Set and Own map an index from 1 to 32 onto the field with that
 * two-digit number. OwnAll treats the flags as two groups: tree 0 covers 1 to 15 and tree 1 covers
 * 16 to 32. Pack and Unpack walk all thirty-two flags in the same fixed order, so a buffer written
 * by Pack on one side restores the same flags when Unpack reads it on the other.
 */
using Lidgren.Network;

namespace TALBETRA
{
    public class BuildUpgrades
	{



		#region SET

		/// <summary>
		/// The index is 1-based: Set(3, true) sets bu03. There is no default case, so Set(0, …) or
		/// Set(33, …) changes nothing and throws nothing.
		/// </summary>
		public void Set(int upgrade, bool value)
        {
			switch(upgrade)
            {
				case 1:bu01 = value;break;
				case 2:bu02 = value;break;
				case 3:bu03 = value;break;
				case 4:bu04 = value;break;
				case 5:bu05 = value;break;
				case 6:bu06 = value;break;
				case 7:bu07 = value;break;
				case 8:bu08 = value;break;
				case 9:bu09 = value;break;
				case 10:bu10 = value;break;
				case 11:bu11 = value;break;
				case 12:bu12 = value;break;
				case 13:bu13 = value;break;
				case 14:bu14 = value;break;
				case 15:bu15 = value;break;
				case 16:bu16 = value;break;
				case 17:bu17 = value;break;
				case 18:bu18 = value;break;
				case 19:bu19 = value;break;
				case 20:bu20 = value;break;
				case 21:bu21 = value;break;
				case 22:bu22 = value;break;
				case 23:bu23 = value;break;
				case 24:bu24 = value;break;
				case 25:bu25 = value;break;
				case 26:bu26 = value;break;
				case 27:bu27 = value;break;
				case 28:bu28 = value;break;
				case 29:bu29 = value;break;
				case 30:bu30 = value;break;
				case 31:bu31 = value;break;
				case 32:bu32 = value;break;
			}
		}

		#endregion

		#region OWN

		/// <summary>
		/// An index outside 1 to 32 falls through the switch to the final false, so an unknown
		/// index reads the same as an upgrade that is not owned.
		/// </summary>
		public bool Own(int upgrade)
        {
			switch (upgrade)
			{
				case 1: return bu01;
				case 2: return bu02;
				case 3: return bu03;
				case 4: return bu04;
				case 5: return bu05;
				case 6: return bu06;
				case 7: return bu07;
				case 8: return bu08;
				case 9: return bu09;
				case 10: return bu10;
				case 11: return bu11;
				case 12: return bu12;
				case 13: return bu13;
				case 14: return bu14;
				case 15: return bu15;
				case 16: return bu16;
				case 17: return bu17;
				case 18: return bu18;
				case 19: return bu19;
				case 20: return bu20;
				case 21: return bu21;
				case 22: return bu22;
				case 23: return bu23;
				case 24: return bu24;
				case 25: return bu25;
				case 26: return bu26;
				case 27: return bu27;
				case 28: return bu28;
				case 29: return bu29;
				case 30: return bu30;
				case 31: return bu31;
				case 32: return bu32;
			}
			return false;
		}

		/// <summary>
		/// Returns true only when every flag in the chosen group is set. The groups differ in size,
		/// 15 flags for tree 0 and 17 for tree 1, so adding a flag to a group means editing both
		/// this method and the tree boundary.
		/// </summary>
		public bool OwnAll(int tree = 0)
        {
			if(tree == 0)
            {
				// Each check returns at the first unset flag, so the trailing else is reached only
				// when bu01 through bu15 are all true.
				if(!bu01) return false;
				if(!bu02) return false;
				if(!bu03) return false;
				if(!bu04) return false;
				if(!bu05) return false;
				if(!bu06) return false;
				if(!bu07) return false;
				if(!bu08) return false;
				if(!bu09) return false;
				if(!bu10) return false;
				if(!bu11) return false;
				if(!bu12) return false;
				if(!bu13) return false;
				if(!bu14) return false;
				if(!bu15) return false;
				else
                {
					return true;
                }
            }
			else if(tree == 1)
            {
				// Same early-exit pattern as tree 0, over bu16 through bu32.
				if (!bu16) return false;
				if (!bu17) return false;
				if (!bu18) return false;
				if (!bu19) return false;
				if (!bu20) return false;
				if (!bu21) return false;
				if (!bu22) return false;
				if (!bu23) return false;
				if (!bu24) return false;
				if (!bu25) return false;
				if (!bu26) return false;
				if (!bu27) return false;
				if (!bu28) return false;
				if (!bu29) return false;
				if (!bu30) return false;
				if (!bu31) return false;
				if (!bu32) return false;
				else
				{
					return true;
				}

			}
			// Reached only for a tree value other than 0 or 1, which is reported as not fully
			// owned.
			return false;
        }

		#endregion

		#region COUNT

		/// <summary>
		/// Counts set flags across both groups, giving a result from 0 to 32. With bu01, bu05 and
		/// bu20 set and all others clear, the count is 3.
		/// </summary>
		public int Count()
        {
			int a = 0;
			if (bu01) a++;
			if (bu02) a++;
			if (bu03) a++;
			if (bu04) a++;
			if (bu05) a++;
			if (bu06) a++;
			if (bu07) a++;
			if (bu08) a++;
			if (bu09) a++;
			if (bu10) a++;
			if (bu11) a++;
			if (bu12) a++;
			if (bu13) a++;
			if (bu14) a++;
			if (bu15) a++;
			if (bu16) a++;
			if (bu17) a++;
			if (bu18) a++;
			if (bu19) a++;
			if (bu20) a++;
			if (bu21) a++;
			if (bu22) a++;
			if (bu23) a++;
			if (bu24) a++;
			if (bu25) a++;
			if (bu26) a++;
			if (bu27) a++;
			if (bu28) a++;
			if (bu29) a++;
			if (bu30) a++;
			if (bu31) a++;
			if (bu32) a++;


			return a;
		}

		#endregion

		#region PACK

		/// <summary>
		/// Writes the flags strictly from bu01 to bu32. Lidgren's Write(bool) stores each value as
		/// a single bit, so this adds 32 bits to the buffer.
		/// </summary>
		public void Pack(NetBuffer msg)
		{
			msg.Write(bu01);
			msg.Write(bu02);
			msg.Write(bu03);
			msg.Write(bu04);
			msg.Write(bu05);
			msg.Write(bu06);
			msg.Write(bu07);
			msg.Write(bu08);
			msg.Write(bu09);
			msg.Write(bu10);
			msg.Write(bu11);
			msg.Write(bu12);
			msg.Write(bu13);
			msg.Write(bu14);
			msg.Write(bu15);
			msg.Write(bu16);
			msg.Write(bu17);
			msg.Write(bu18);
			msg.Write(bu19);
			msg.Write(bu20);
			msg.Write(bu21);
			msg.Write(bu22);
			msg.Write(bu23);
			msg.Write(bu24);
			msg.Write(bu25);
			msg.Write(bu26);
			msg.Write(bu27);
			msg.Write(bu28);
			msg.Write(bu29);
			msg.Write(bu30);
			msg.Write(bu31);
			msg.Write(bu32);
		}

		#endregion

		#region UNPACK

		/// <summary>
		/// Reads at the buffer's current read position and in exactly the order Pack wrote, so the
		/// caller must have consumed everything written before the flags. Reordering either method
		/// alone would shift every flag onto the wrong field.
		/// </summary>
		public void Unpack(NetBuffer msg)
		{
			bu01 = msg.ReadBoolean();
			bu02 = msg.ReadBoolean();
			bu03 = msg.ReadBoolean();
			bu04 = msg.ReadBoolean();
			bu05 = msg.ReadBoolean();
			bu06 = msg.ReadBoolean();
			bu07 = msg.ReadBoolean();
			bu08 = msg.ReadBoolean();
			bu09 = msg.ReadBoolean();
			bu10 = msg.ReadBoolean();
			bu11 = msg.ReadBoolean();
			bu12 = msg.ReadBoolean();
			bu13 = msg.ReadBoolean();
			bu14 = msg.ReadBoolean();
			bu15 = msg.ReadBoolean();
			bu16 = msg.ReadBoolean();
			bu17 = msg.ReadBoolean();
			bu18 = msg.ReadBoolean();
			bu19 = msg.ReadBoolean();
			bu20 = msg.ReadBoolean();
			bu21 = msg.ReadBoolean();
			bu22 = msg.ReadBoolean();
			bu23 = msg.ReadBoolean();
			bu24 = msg.ReadBoolean();
			bu25 = msg.ReadBoolean();
			bu26 = msg.ReadBoolean();
			bu27 = msg.ReadBoolean();
			bu28 = msg.ReadBoolean();
			bu29 = msg.ReadBoolean();
			bu30 = msg.ReadBoolean();
			bu31 = msg.ReadBoolean();
			bu32 = msg.ReadBoolean();
		}

		#endregion

		#region VARIABLES

		/// <summary>
		/// All fields start false, so a new instance owns nothing. They are public, so code can
		/// write them directly without going through Set.
		/// </summary>
		public bool bu01 = false;
		public bool bu02 = false;
		public bool bu03 = false;
		public bool bu04 = false;
		public bool bu05 = false;
		public bool bu06 = false;
		public bool bu07 = false;
		public bool bu08 = false;
		public bool bu09 = false;
		public bool bu10 = false;
		public bool bu11 = false;
		public bool bu12 = false;
		public bool bu13 = false;
		public bool bu14 = false;
		public bool bu15 = false;
		public bool bu16 = false;
		public bool bu17 = false;
		public bool bu18 = false;
        public bool bu19 = false;
        public bool bu20 = false;
        public bool bu21 = false;
        public bool bu22 = false;
        public bool bu23 = false;
        public bool bu24 = false;
        public bool bu25 = false;
        public bool bu26 = false;
        public bool bu27 = false;
        public bool bu28 = false;
        public bool bu29 = false;
        public bool bu30 = false;
		public bool bu31 = false;
		public bool bu32 = false;

		#endregion
	}
}

namespace TALBETRA
{
    // A range of whole numbers, Min to Max, both ends included (as Utils.RandomInt).
    public class MinMax
    {
        public int Min;

        public int Max;

        public MinMax(int min, int max)
        {
            Min = min;
            Max = max;
        }

        // A range of one value.
        public MinMax(int value) : this(value, value)
        {
        }

        // A range of one value; the fraction is dropped.
        public MinMax(float value) : this((int)value, (int)value)
        {
        }

        public void Set(int min, int max)
        {
            Min = min;
            Max = max;
        }

        // A random value from Min to Max.
        public int Random()
        {
            return Utils.RandomInt(Min, Max);
        }

        // A random value from Min to Max in steps of step: Random(10) on 0-50 gives 0, 10, ... 50.
        public int Random(int step)
        {
            if (step <= 1)
                return Random();
            return Min + Utils.RandomInt(0, (Max - Min) / step) * step;
        }
    }
}

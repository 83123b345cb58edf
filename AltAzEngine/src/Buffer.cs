/*
 * Fixed-size ring of (x, y) float pairs: AddValue writes at Index and advances it, wrapping to 0
 * so the oldest entry is overwritten; Clear resets Index and reallocates at the same size.
 */
using System;

namespace AltAzEngine
{
   
    public class Buffer
    {
        public Tuple<float, float>[] BufferedData { get; private set; }
        public int Index { get; private set; }
        public Buffer(int size)
        {
            BufferedData = new Tuple<float, float>[size];
        }

        public void Clear() 
        {
            Index = 0;
            BufferedData = new Tuple<float, float>[Size];
        }

        public int Size
        {
            get
            {
                return BufferedData.Length;
            }
        }

        public void AddValue(float x, float y)
        {
            BufferedData[Index] = new Tuple<float, float>(x, y);
            Index = (Index + 1) % Size;
        }
    }
}

/*
 * Serializable class with two int fields, both zero after construction.
 */
using System;

namespace lanvaria.HAL
{
    [Serializable]
    public class Package
    {
        public int dummy;
        public int dummy2;
        
        public Package()
        {
            dummy = 0;
            dummy2 = 0;
        }


    }
}

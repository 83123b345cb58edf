/*
 * Attribute holding an integer instance number, which is 1 when the parameterless constructor is
 * used.
 */
using System;

namespace ASCOM.CalsaTec.Instance
{

    public class InstanceIDAttribute : Attribute
    {
        public int InstanceID { get; set; } = 1;

        public InstanceIDAttribute() { }
        
        public InstanceIDAttribute(int instanceID) => InstanceID = instanceID;
    }
}

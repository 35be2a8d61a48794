/*
 * Custom attribute that only stores the name string passed to its constructor.
 */
using System;



namespace Syranex.Core
{
    public class JsonAttribute : Attribute
    {
        public JsonAttribute(string name)
        {
            this.name = name;
        }
        public string name;
    }
}

using System.Collections.Generic;

namespace BraviNo.Tresi
{
    public partial class Flux
    {
        public Flux()
        {
            this.properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// A member called name of parent.
        /// </summary>
        public Flux(Flux parent, string name) : this()
        {
            this.parent = parent;
            this.name = name;
        }
    }
}

using System;
using ValviTor.ZebServiceNew;

namespace ValviTor
{
    /// <summary>
    /// One data set as the lists show it, made from the service's ZebFileProperties.
    /// </summary>
    public class RallenexFile
    {
        public RallenexFile(ZebFileProperties props)
        {
            ID = props.ID;
            Name = props.Name;
            Date = props.Date;
            Cost = props.Cost;
            Flagged = props.Flagged;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
        public DateTime Date { get; private set; }
        /// <summary>
        /// The credits the purchase of the results takes.
        /// </summary>
        public int Cost { get; private set; }
        public bool Flagged { get; private set; }
    }
}

using System;

namespace Encore.DataContainers.People
{
    /// <summary>
    /// A person known to the system.
    /// </summary>
    public class Person
    {
        public int Id { get; set; }
        public Guid GUID { get; set; }
    }
}

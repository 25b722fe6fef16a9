namespace Encore.DataContainers.People
{
    /// <summary>
    /// A patient, seen through the person behind it.
    /// </summary>
    public class Patient
    {
        public Patient()
        {
            AssociatedPerson = new Person();
        }

        public Person AssociatedPerson { get; private set; }
    }
}

namespace Obtanix.Sid
{
    /// <summary>
    /// One security level of a Levels element: its number and its name.
    /// </summary>
    public class SecurityLevelDescriptor
    {
        public SecurityLevelDescriptor(int number, string name)
        {
            Number = number;
            Name = name;
        }

        public int Number { get; }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}

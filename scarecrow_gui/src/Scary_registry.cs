/*
 * Holds one name string, set only by the constructor and read through Name.
 */
namespace scarecrow_gui
{
    public class Scary_registry
    {
        public string Name { get; private set; }
        public Scary_registry(string name)
        {
            Name = name;
        }
    }
}

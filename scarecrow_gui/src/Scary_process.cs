/*
 * Holds one name string, set only by the constructor and read through Name.
 */
namespace scarecrow_gui
{
    public class Scary_process
    {
        public string Name { get; private set; }
        public Scary_process(string name)
        {
            Name = name;
        }
    }
}

namespace FentaVikAPI.Domain.Behaviors
{
    /// <summary>
    /// A folder of a notebook's tree.
    /// </summary>
    public class LevelNode
    {
        public string TreeId { get; set; }
        public string Name { get; set; }
    }

    public class Notebook
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

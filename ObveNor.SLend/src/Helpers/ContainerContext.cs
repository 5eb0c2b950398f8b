using System.ComponentModel.Composition.Hosting;

namespace ObveNor.Silverlight.Helpers.MEF
{
    /// <summary>
    /// Holds the MEF container with the application's parts.
    /// </summary>
    public class ContainerContext
    {
        private static readonly ContainerContext CurrentContext = new ContainerContext();

        public static ContainerContext Current
        {
            get { return CurrentContext; }
        }

        public CompositionContainer Container { get; set; }
    }
}

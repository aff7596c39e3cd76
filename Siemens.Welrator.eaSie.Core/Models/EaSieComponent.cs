using System;
using Siemens.Welrator.eaSie.Core.Enum;

namespace Siemens.Welrator.eaSie.Core.Models
{

    /// <summary>
    /// Ea sie component.
    /// </summary>
    public class EaSieComponent
    {
        /// <summary>
        /// Gets or sets the identifier, represents the service name.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid? Id { get; set; }

        /// <summary>
        /// Gets or sets how the service(Name) will be visible on consoles.
        /// </summary>
        /// <value>The display visual.</value>
        public EaSieComponetTypeVisual DisplayVisual { get; set; }

        /// <summary>
        /// Gets or sets the type of the adapter.
        /// This setter and getter ist obsolete. Use the new properties ComponentSubType and ComponentType.
        /// <see cref="ComponentSubType"/>
        /// <see cref="ComponentType"/>
        /// </summary>
        /// <value>The type of the adapter.</value>
        [Obsolete("Use the new property ComponentSubType.")]
        public EaSieComponentSubType AdapterType
        {
            // Reads the same backing value as ComponentSubType, so the old and new properties
            // never disagree on the sub type.
            get { return this.ComponentSubType; }
            // The obsolete setter writes two properties. Assigning it after ComponentType silently
            // resets ComponentType to Adapter, so the order of assignment matters.
            set
            {
                this.ComponentSubType = value;
                // Setting a sub type through the old property always implies the component is an
                // adapter.
                this.ComponentType = EaSieComponentType.Adapter;
            }
        }
        /// <summary>
        /// Gets or sets the type of the component.
        /// </summary>
        /// <value>The type of the component.</value>
        public EaSieComponentType ComponentType{ get; set; }
        
        /// <summary>
        /// Gets or sets the sub type of the component.
        /// </summary>
        /// <value>The sub type of the component.</value>
        public EaSieComponentSubType ComponentSubType { get; set; }
        /// <summary>
        /// Gets or sets the status of this
        /// <see cref="T:Siemens.Welrator.eaSie.Core.Models.EaSieComponent"/>.
        /// </summary>
        /// <value>The component status.</value>
        public ComponentStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the command types which are processed by the component (types of interface Siemens.Welrator.eaSie.Core.Commands.ICommand).
        /// </summary>
        /// <value>An array of strings representing the assembly qualified names of the respective .net types.</value>
        public String[] CommandTypes { get; set; }

        /// <summary>
        /// Gets or sets the component registered time text.
        /// </summary>
        /// <value>The component registered time text.</value>
        public DateTime ComponentRegisteredTimeText { get; set; } = DateTime.Now;

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current
        /// <see cref="T:Siemens.Welrator.eaSie.Core.Models.EaSieComponent"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current
        /// <see cref="T:Siemens.Welrator.eaSie.Core.Models.EaSieComponent"/>.</returns>
        public override string ToString()
        {
            // There is no separator between the sub type and the Guid. When Id is null the text is
            // just the sub type name.
            return $"{ComponentSubType}{Id}";
        }
    }
}

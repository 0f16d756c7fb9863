/*
 * Event payload carrying an arbitrary object through the Obj property.
 */
using System;

namespace TALBETRA.Entities.Objects
{
    public class InteractableEventArgs : EventArgs
    {
        public object Obj { get; set; }
    }
}

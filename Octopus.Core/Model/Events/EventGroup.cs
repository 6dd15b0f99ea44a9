using System.Collections.Generic;

namespace Octopus.Core.Model.Events;

/// <summary>A named group of event categories, such as the events about machines.</summary>
public class EventGroup(params EventCategory[] categories)
{
    public static readonly EventGroup Machines = new(EventCategory.MachineCreated, EventCategory.MachineDeleted, EventCategory.MachineModified);

    public IReadOnlyCollection<EventCategory> GetCategories() => categories;
}

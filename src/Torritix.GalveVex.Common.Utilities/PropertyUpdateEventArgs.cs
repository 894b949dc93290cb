/*
 * Event data that carries a global property, its value as a string and a separate Type, all
 * assigned by the constructor.
 */
using System;
using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;

namespace Torritix.GalveVex.Common.Utilities;

public class PropertyUpdateEventArgs : EventArgs
{
  public GlobalProperty Property { get; init; }

  public Type OriginalType { get; init; }

  public string PropertyValue { get; init; }

  public PropertyUpdateEventArgs(GlobalProperty property, string propertyValue, Type originalType)
  {
    Property = property;

    OriginalType = originalType;

    PropertyValue = propertyValue;
  }
}

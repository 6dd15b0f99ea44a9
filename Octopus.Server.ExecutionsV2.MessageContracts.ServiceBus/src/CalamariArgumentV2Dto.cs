/*
 * Name and value pair that Json.NET builds through its constructor; a null value is stored as an
 * empty string, while Name is kept as given.
 */
using Newtonsoft.Json;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CalamariArgumentV2Dto
{
  [JsonConstructor]
  public CalamariArgumentV2Dto(string name, string value)
  {
    Name = name;
    Value = value ?? "";
  }

  public string Name { get; }
  public string Value { get; }
}

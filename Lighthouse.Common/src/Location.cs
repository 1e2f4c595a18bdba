/*
 * Latitude/longitude pair that BaseBridge serializes into "location:changed" web messages.
 */
#nullable disable
namespace Lighthouse.Common
{
  public class Location 
  {
    /// <summary>
    /// These property names become the JSON keys the page reads.
    /// </summary>
    public double lat { get; set; }
    public double lng { get; set; }
  }
}

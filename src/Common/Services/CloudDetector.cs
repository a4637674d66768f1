namespace Syteto.Common.Services;

public class CloudDetector : ICloudDetector
{
}

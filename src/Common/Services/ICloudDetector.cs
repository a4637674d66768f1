namespace Syteto.Common.Services;

public interface ICloudDetector
{
}

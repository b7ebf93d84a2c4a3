/// <summary>
/// Maps a file path to a TordelinPluginBase.PanoMediaType classification.
/// </summary>
public delegate TordelinPluginBase.PanoMediaType PanoImageDetect(string aPath);

/// <summary>
/// Callback signature taking the Wormhole involved and returning nothing.
/// </summary>
public delegate void OnSuckedIntoWormholeEvent(Wormhole wormhole);

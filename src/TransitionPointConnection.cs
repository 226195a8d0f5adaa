/*
 * Pairs two transition points into one directed edge from the start point's scene to the end
 * point's scene. The constructor copies each scene's clean path and gate object name, so both
 * points must have a Hierarchy set.
 */
namespace Meltavio.CompletionistMap;

public class TransitionPointConnection
{
    public Serialized.TransitionPointData StartPointData;
    public string StartLocationName;
    public string StartGateName;
    public string EndLocationName;
    public string EndGateName;
    public Serialized.TransitionPointData EndPointData;

    public TransitionPointConnection(Serialized.TransitionPointData startPointData, Serialized.TransitionPointData endPointData)
    {
        this.StartPointData = startPointData;
        this.EndPointData = endPointData;
        this.StartLocationName = startPointData.Hierarchy.CleanScenePath;
        this.StartGateName = startPointData.GameObjectName;
        this.EndLocationName = endPointData.Hierarchy.CleanScenePath;
        this.EndGateName = endPointData.GameObjectName;
    }
}

// Stand-in for the platform's business component marker and the retrieval depth of a component
// converted to its data object.
namespace Xiap.Framework
{
    /// <summary>A component of a platform entity tree (header, section, instalment pattern, ...).</summary>
    public interface IBusinessComponent
    {
    }

    /// <summary>How much of a component tree is retrieved: Shallow leaves the child collections out.</summary>
    public enum RetrievalType
    {
        SingleNode,
        ReturnHierarchy,
        Shallow
    }
}

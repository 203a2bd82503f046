// Stand-in for the platform's business component: the common type of its business objects, and
// the retrieval depth of a component converted to its data object.
namespace Xiap.Framework
{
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

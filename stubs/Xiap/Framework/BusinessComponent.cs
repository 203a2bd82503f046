// Stand-in for the platform's business component: the common type of its business objects.
namespace Xiap.Framework
{
    public interface IBusinessComponent
    {
    }
}

/*
 * An empty class with no members, state or behavior.
 */
namespace FindMyFiles.Model
{
    public class SearchModel
    {
    }
}

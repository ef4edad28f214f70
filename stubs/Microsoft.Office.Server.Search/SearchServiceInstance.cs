// Stand-in for the search service instance of Microsoft.Office.Server.Search (SharePoint's search
// assembly, which can't be had here). The farm file names this type on a search instance; its
// role is the instance's "role" attribute there.
using Microsoft.SharePoint.Administration;

namespace Microsoft.Office.Server.Search.Administration
{
    public class SearchServiceInstance : SPServiceInstance
    {
        public string Role
        {
            get { return (string)Properties["role"]; }
        }
    }
}

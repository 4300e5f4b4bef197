/*
 * Holds a form name and a list view name as plain settable data.
 */
namespace Roam.View.Pages.MyTasks
{
    class MyTaskFormNamesViewModel
    {
        public string FormName { get; set; }
        public string ListViewName { get; set; }
    }
}

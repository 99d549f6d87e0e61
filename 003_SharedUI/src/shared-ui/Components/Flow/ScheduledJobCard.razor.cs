using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Flow
{
    public partial class ScheduledJobCard : NowComponent
    {
        /// <summary>
        /// Represents an instance of the NavigationManager class.
        /// </summary>
        [Inject] private NavigationManager navMan { get; set; } = null!;
        /// <summary>
        /// Gets or sets the ScheduledJobDM object.
        /// </summary>
        /// <value>The ScheduledJobDM object representing the scheduled job.</value>
        [Parameter][EditorRequired] public ViewModels.ScheduledJobDM Job { get; set; } = new ViewModels.ScheduledJobDM ();
        /// <summary>
        /// Style for the tasks element.
        /// </summary>
        private string TasksStyle { get; set; } = "display:none !important;";
        /// <summary>
        /// Gets the style for displaying the description based on the presence of tasks and their description.
        /// </summary>
        /// <returns>A string representation of the display style based on the presence of tasks and their description.</returns>
        private string DescriptionStyle => !Job.TaskData.Any() || string.IsNullOrEmpty(Job.TaskData.First().Description) ? "display:none;" : string.Empty;
        /// <summary>
        /// Gets the number of tasks followed by the singular or plural task label.
        /// </summary>
        /// <returns>
        /// The task count and its label.
        /// </returns>
        private string NumTasks => Job.TaskCount.ToString() + " " + (Job.TaskCount != 1 ? Strings.Tasks : Strings.Task);
        /// <summary>
        /// Represents the color assigned to a task.
        /// </summary>
        private Color TasksColor { get; set; }
        /// <summary>
        /// Performs initialization logic when the object is initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking ("flow", [ "scheduledJobCard" ]);
        }
        /// <summary>
        /// Gets the users assigned to a job and returns a comma-separated string of their usernames.
        /// </summary>
        /// <returns>A string containing the concatenated usernames of the users assigned to the job.</returns>
        private string GetUsers()
        {
            string userList = string.Empty;

            foreach (ViewModels.ScheduledJobDM.User user in Job.Users)
            {
                if (userList.Length > 0)
                {
                    userList += ", ";
                }
                userList += user.UserName;
            }

            return userList;
        }
        /// <summary>
        /// Gets the scheduled date of the job in a string format.
        /// </summary>
        /// <returns>A string containing the scheduled date of the job.</returns>
        private string GetScheduledDate()
        {
            DateTime localTime = Job.JobScheduledDate.ToLocalTime();
            return localTime.ToString ( "D" ) + " " + localTime.ToString ( "t" ).ToString();
        }
        /// <summary>
        /// Retrieves the due date of the job in a string format.
        /// </summary>
        /// <returns>A string containing the due date of the job.</returns>
        private string GetDueDate()
        {
            if (Job.DueDate.HasValue)
            {
                DateTime localTime = Job.DueDate.Value.ToLocalTime();
                return localTime.ToString ( "D" ) + " " + localTime.ToString ( "t" ).ToString ();
            }
            return Strings.None;
        }
        /// <summary>
        /// Toggles the visibility of the tasks element.
        /// </summary>
        /// <remarks>
        /// If the TasksStyle is empty, hides the tasks element by setting TasksStyle to "display:none !important;".
        /// Otherwise, shows the tasks element by setting TasksStyle to an empty string.
        /// </remarks>
        private void ShowTasks()
        {
            if (string.IsNullOrEmpty(TasksStyle))
            {
                TasksStyle = "display:none !important;";
                TasksColor = Color.Default;
            }
            else
            {
                TasksStyle = string.Empty;
                TasksColor = Color.Primary;
            }
        }
    }
}

/*
 * Declares a void callback type that takes one TaskProject instance.
 */
using lanvaria.Service.TaskManagerSpace;

namespace galriTra.CallCenter.Projects
{
 public  delegate void ProjectEditInvoker(TaskProject tp);
}

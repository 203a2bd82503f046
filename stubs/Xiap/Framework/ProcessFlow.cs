// Stand-in for the platform's process handling: the process flow maps (read from the host's
// configuration section xiap/custom/processFlowMaps), the helpers that start a workflow process
// linked to a component and find it again, and the workflow tasks (records of the store) that a
// process waits on, found by process and component and actioned along a route.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xiap.Framework.Configuration;
using Xiap.Framework.Data.Tasks;
using Xiap.K2Integration.K2BPServices;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public class LinkedComponentItem
    {
        public int SystemComponentId { get; set; }
        public long ComponentId { get; set; }
    }

    /// <summary>The component a workflow process was started for.</summary>
    public class WorkflowProcessLink
    {
        public int ProcessId { get; set; }
        public int SystemComponentId { get; set; }
        public long ComponentId { get; set; }
    }

    /// <summary>A task of a workflow process, waiting in an activity until it is actioned.</summary>
    public class WorkflowTask : IProcessEvent
    {
        public string SerialNumber { get; set; }
        public int ProcessId { get; set; }
        public string ActivityName { get; set; }
        public string AssignedTo { get; set; }
        public string ActionedRoute { get; set; }
    }

    public static class ProcessHandlerConfigHelper
    {
        /// <summary>The workflow name of the flow map at the path with the alias; null when none is configured.</summary>
        public static string GetWorkflowName(string processFlowMapPath, string alias)
        {
            return FlowMap(processFlowMapPath, alias)?.GetAttribute("workflowName");
        }

        /// <summary>The route the flow map takes from the activity; null when none is configured.</summary>
        public static string GetRouteName(string processFlowMapPath, string alias, string activityName)
        {
            var route = FlowMap(processFlowMapPath, alias)?.ChildNodes.OfType<XmlElement>().FirstOrDefault(r => r.GetAttribute("activityName") == activityName);
            return route?.GetAttribute("routeName");
        }

        private static XmlElement FlowMap(string processFlowMapPath, string alias)
        {
            var section = ConfigurationFactory.ConfigurationManager.GetSection<XmlNode>("xiap/custom/processFlowMaps");
            return section?.SelectNodes(processFlowMapPath).OfType<XmlElement>().FirstOrDefault(m => m.GetAttribute("alias") == alias);
        }
    }

    public static class ProcessHandlerHelper
    {
        /// <summary>The ID of the running process with the name and folio started for the component; -1 when none is.</summary>
        public static long GetProcessId(string folio, string processName, long componentId, int systemComponentId)
        {
            var store = Store.Current;
            var process = store.WorkflowProcesses.FirstOrDefault(p => !p.Terminated && p.ProcessName == processName && p.Folio == folio && IsStartedFor(p, componentId, systemComponentId));
            return process == null ? -1 : process.Id;
        }

        /// <summary>Whether the process was started for the component.</summary>
        internal static bool IsStartedFor(WorkflowProcess process, long componentId, long systemComponentId)
        {
            return Store.Current.WorkflowProcessLinks.Any(l => l.ProcessId == process.Id && l.ComponentId == componentId && l.SystemComponentId == systemComponentId);
        }

        /// <summary>Starts the process for the component, with the data as its properties.</summary>
        public static void InstantiateProcess(string processName, string folio, Dictionary<string, object> data, LinkedComponentItem linkedComponent)
        {
            int processId = ProcessManagementFactory.ProcessManagement.Instantiate(new InstantiateProcessRequest
            {
                UserName = XiapIdentity.GetCurrentIdentity().Name,
                ProcessName = processName,
                Folio = folio,
                Properties = data
            });
            var store = Store.Current;
            lock (store)
            {
                store.WorkflowProcessLinks.Add(new WorkflowProcessLink { ProcessId = processId, SystemComponentId = linkedComponent.SystemComponentId, ComponentId = linkedComponent.ComponentId });
            }

            Store.Commit();
        }
    }

    public interface IProcessHandlerHelper
    {
        void ReassignAndAction(string userName, string routeName, string serialNumber);
    }

    [StandInFor(typeof(IProcessHandlerHelper))]
    public class ProcessHandlerHelperService : IProcessHandlerHelper
    {
        /// <summary>Assigns the open task to the user and actions it along the route; throws when there is no such task.</summary>
        public void ReassignAndAction(string userName, string routeName, string serialNumber)
        {
            var task = Store.Current.WorkflowTasks.FirstOrDefault(t => t.SerialNumber == serialNumber && t.ActionedRoute == null);
            if (task == null)
            {
                throw new InvalidOperationException(string.Format("No open task '{0}'", serialNumber));
            }

            task.AssignedTo = userName;
            task.ActionedRoute = routeName;
            Store.Commit();
        }
    }
}

namespace Xiap.Framework.Data.Tasks
{
    public interface IProcessEvent
    {
        string ActivityName { get; }
        string SerialNumber { get; }
    }

    public interface ITaskService
    {
        IEnumerable<IProcessEvent> FindProcessEvents(string processName, long componentId, long systemComponentId);
    }

    [StandInFor(typeof(ITaskService))]
    public class TaskService : ITaskService
    {
        /// <summary>The open tasks of the running processes of that name (with or without its folder) started for the component.</summary>
        public IEnumerable<IProcessEvent> FindProcessEvents(string processName, long componentId, long systemComponentId)
        {
            var store = Store.Current;
            var processes = store.WorkflowProcesses
                .Where(p => !p.Terminated && (p.ProcessName == processName || p.ProcessName.EndsWith("\\" + processName))
                    && Common.ProcessHandlerHelper.IsStartedFor(p, componentId, systemComponentId))
                .Select(p => p.Id).ToList();
            return store.WorkflowTasks.Where(t => t.ActionedRoute == null && processes.Contains(t.ProcessId)).ToList();
        }
    }
}

// Stand-in for the platform's workflow server: a started process is a record of the store
// (ID, name, folio, starting user, the data it was handed); Retrieve finds the running ones by
// name and folio and Terminate ends one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.K2Integration.K2BPServices
{
    public class WorkflowProcess
    {
        public int Id { get; set; }
        public string ProcessName { get; set; }
        public string Folio { get; set; }
        public string UserName { get; set; }
        public bool Terminated { get; set; }
        public string TerminatedBy { get; set; }
        public List<WorkflowProcessProperty> Properties { get; set; }
    }

    public class WorkflowProcessProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ProcessCriteria
    {
        public string ProcessName { get; set; }
        public string Folio { get; set; }
    }

    public class ProcessRequest
    {
        public ProcessCriteria Criteria { get; set; }
    }

    public class TerminateProcessRequest
    {
        public string UserName { get; set; }
        public int ProcessId { get; set; }
    }

    public class InstantiateProcessRequest
    {
        public string UserName { get; set; }
        public string ProcessName { get; set; }
        public string Folio { get; set; }
        public Dictionary<string, object> Properties { get; set; }
        public bool SkipLinkedComponentsNullCheck { get; set; }
    }

    public interface IProcessManagement
    {
        int Instantiate(InstantiateProcessRequest request);
    }

    public static class ProcessManagementFactory
    {
        public static IProcessManagement ProcessManagement => new ProcessManagement();
    }

    public class ProcessManagement : IProcessManagement
    {
        /// <summary>Starts the named process; returns its ID.</summary>
        public int Instantiate(InstantiateProcessRequest request)
        {
            var store = Store.Current;
            var process = new WorkflowProcess
            {
                Id = (int)store.NextId(),
                ProcessName = request.ProcessName,
                Folio = request.Folio,
                UserName = request.UserName,
                Properties = (request.Properties ?? new Dictionary<string, object>()).Select(p => new WorkflowProcessProperty { Name = p.Key, Value = Convert.ToString(p.Value, CultureInfo.InvariantCulture) }).ToList()
            };
            lock (store)
            {
                store.WorkflowProcesses.Add(process);
            }

            Store.Commit();
            return process.Id;
        }

        /// <summary>The running processes with the criteria's name and folio.</summary>
        public IEnumerable<WorkflowProcess> Retrieve(ProcessRequest request)
        {
            return Store.Current.WorkflowProcesses
                .Where(p => !p.Terminated && p.ProcessName == request.Criteria.ProcessName && p.Folio == request.Criteria.Folio)
                .ToList();
        }

        /// <summary>Ends the running process; throws when there is none with that ID.</summary>
        public void Terminate(TerminateProcessRequest request)
        {
            var process = Store.Current.WorkflowProcesses.FirstOrDefault(p => p.Id == request.ProcessId && !p.Terminated);
            if (process == null)
            {
                throw new InvalidOperationException(string.Format("No running process {0}", request.ProcessId));
            }

            process.Terminated = true;
            process.TerminatedBy = request.UserName;
            Store.Commit();
        }
    }
}

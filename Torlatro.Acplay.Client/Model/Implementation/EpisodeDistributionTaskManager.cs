/*
 * Runs one episode task by fetching a request from the service factory's episode task service,
 * waiting for it synchronously, then returning that service's processing task.
 */
using System.Threading.Tasks;
using Zensatec.ClientModel;
using Torlatro.Injection;
using Torlatro.Acplay.ClientLibrary.Service;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.Client.Model.Implementation {
  internal class EpisodeDistributionTaskManager : GeneralInjected, IDistributionTaskManager {
    
    public Task<bool> ExecuteEpTask() {
      var service = ServiceFactory.EpTaskService;
      var request = service.GetTaskRequest().Result;
      return service.ProcessTask(request);
    }
  }
}

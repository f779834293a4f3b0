/*
 * Serves the multi-commcell pages. It lists and looks up the registered commcells in the CommServe
 * store and rewrites their names, URLs and user lists in place. Because the store is one shared
 * singleton, each change is seen by later requests.
 */
using AppMsg;
using CvEntitiesMsg;

namespace GALLANIX.WebServer.Handlers.MultiCommcell
{
    public class CVWebHandlerMultiCommcell : CVWebHandlerBase
    {
        public string GetLandingPageForUser()
        {
            WebSessionInfo.GetLoggedInUserInfo(out UserEntity user);
            // Sends the user to the first registered commcell that holds them, in store order, or
            // to the local commcell's own URL when none does. Throws UnauthorizedAccessException
            // when the token has no session.
            return (CommcellsOf(user.userName).FirstOrDefault() ?? CommServe.commcell).commcellUrl;
        }

        /// <summary>
        /// An id of 0 lists every registered commcell.
        /// </summary>
        public List<ServiceCommcell> GetServiceCommcellAssociations(int commcellId) =>
            CommServe.commcells.Where(commcell => commcellId == 0 || commcell.commcellMetadata.commcellId == commcellId).ToList();

        public ServiceCommcell GetServiceCommcellProperties(int commcellId) =>
            FindCommcell(null, commcellId) ?? new ServiceCommcell { error = Error($"No commcell with id [{commcellId}]") };

        public ServiceCommcell GetServiceCommcellUserSpace(bool isRegistration) => new ServiceCommcell
        {
            commcellMetadata = isRegistration ? CommServe.commcell : null,
            userNames = CommServe.users.Select(user => user.userName).ToList()
        };

        public GenericEntityResponse UpdateMultiCommcellSecurity(SetSecurityAssociationsThreeWayAssociationRequest req)
        {
            // Associations are applied in order, so an unknown commcell midway returns an error
            // with the earlier commcells' user lists already replaced.
            foreach (var association in req.associations)
            {
                var commcell = FindCommcell(association.commcellMetadata?.commcellGUID, association.commcellMetadata?.commcellId ?? 0);
                if (commcell == null)
                    return Error("Commcell of the association not found");
                commcell.userNames = association.userNames;
            }
            return new GenericEntityResponse();
        }

        public GenericEntityResponse UpdateServiceCommcellProperties(UpdateServiceCommcellPropertiesReq req, int userId)
        {
            var commcell = FindCommcell(req.commcellMetadata?.commcellGUID, req.commcellMetadata?.commcellId ?? 0);
            if (commcell == null)
                return Error("Commcell not found");
            commcell.commcellMetadata.commcellName = req.commcellMetadata.commcellName;
            commcell.commcellMetadata.commcellUrl = req.commcellMetadata.commcellUrl;
            return new GenericEntityResponse();
        }
    }
}

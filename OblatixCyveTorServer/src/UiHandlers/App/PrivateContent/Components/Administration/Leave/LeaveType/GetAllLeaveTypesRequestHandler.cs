/*
 * Answers GetAllLeaveTypesRequest with every stored leave type. Each type is first built as the
 * reports' leave type model with the current translation, then copied into a LeaveTypeItem. The
 * item keeps the id, name, color, special type and whether the type can be edited.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.UiWebApiModel.LeaveApi;
using ReportLeaveTypeModel = Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models.LeaveTypeModel;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.LeaveType;

public class GetAllLeaveTypesRequestHandler(LeaveTypeDatabase leaveTypeDatabase, TranslationCache translationCache) : IRequestHandler<GetAllLeaveTypesRequest, GetAllLeaveTypesResponse>
{
    public async Task<GetAllLeaveTypesResponse> Handle(GetAllLeaveTypesRequest request, CancellationToken cancellationToken)
    {
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // Items keep the order in which the database returns them; the name comes from the
        // reports' model built with the translation.
        return new GetAllLeaveTypesResponse((await leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Select(t => ReportLeaveTypeModel.Create(t, translation))
            .Select(t => new LeaveTypeItem(t.Id, t.Name, t.Color, t.SpecialType, t.IsEditable))
            .ToArray());
    }
}

/*
 * Sends one comment and fetches comments by id, from 0 by default. Sends cached comments using
 * chooseMatch, which picks one match from several for a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;

namespace Zensatec.ClientModel
{
    public interface ICommentManager
    {
        Task SendComment(DmItem dmItem);

        Task<List<DmItem>> GetComments(string id, long from = 0L);

        Task SendCommentsInCache(Func<MatchResult[], string, MatchResult> chooseMatch);
    }
}

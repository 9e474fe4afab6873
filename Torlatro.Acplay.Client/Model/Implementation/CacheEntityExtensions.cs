/*
 * Converts between service-side types (match results, related comment sources, comment items) and
 * the cache entity types, in both directions. Match and related entities record the file name
 * taken from the file's video information, and match entities also keep the file hash. A null
 * match is stored as an entity marked empty, and reading that entity back yields null.
 * FindRelatedByFileInfo chains the accessor lookup with the per-entity conversion.
 */
using Zensatec.Cache.Accessor;
using Zensatec.Cache.Entity;
using Torlatro.Acplay.ClientLibrary.Provider;
using Torlatro.Acplay.ClientLibrary.Service;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torlatro.Acplay.Client.Model.Implementation
{
	#region 匹配结果
	/// <summary>
	/// 评论匹配信息扩展
	/// </summary>
	public static class CacheEntityExtensions
	{
		/// <summary>
		/// A null match still produces an entity with the file hash and name, marked empty, so the
		/// absence of a match can be cached like a real result.
		/// </summary>
		public static MatchEntity ToMatchEntity(this MatchResult match, Zensatec.ClientModel.FileInformation fileInfo)
		{
			if (match == null)
			{
				var emptyMatch = new MatchEntity { FileHash = fileInfo.Hash ?? string.Empty, FileName = fileInfo.ToVideoInformation().FileName, };
				emptyMatch.MarkAsEmptyMatch();
				return emptyMatch;
			}
			// EpisodeId must parse as an int, or int.Parse throws; "0123" is stored as 123 and
			// ToMatchResult returns it as "123".
			return new MatchEntity {
				FileHash = fileInfo.Hash ?? string.Empty,
				FileName = fileInfo.ToVideoInformation().FileName,
				EID = int.Parse(match.EpisodeId),
				ATitle = match.AnimeTitle,
				ETitle = match.EpisodeTitle,
				Shift = match.Shift,
				Type = match.Type
			};
		}

		/// <summary>
		/// Returns null both for a missing entity and for one marked empty, so callers see the same
		/// result either way.
		/// </summary>
		public static MatchResult ToMatchResult(this MatchEntity entity)
		{
			if (entity == null || entity.IsEmptyMatch())
			{
				return null;
			}
			return new MatchResult {
				EpisodeId = entity.EID.ToString(),
				AnimeTitle = entity.ATitle,
				EpisodeTitle = entity.ETitle,
				Shift = entity.Shift,
				Type = entity.Type
			};
		}
		#endregion

		#region 弹幕库
		/// <summary>
		/// Only file name, URL and shift are stored; the provider is not kept and is rebuilt from
		/// the URL in ToRelatedItem.
		/// </summary>
		public static RelatedEntity ToRelatedEntity(this RelatedItem relatedItem, Zensatec.ClientModel.FileInformation fileInfo)
		{
			return new RelatedEntity {
				FileName = fileInfo.ToVideoInformation().FileName,
				Url = relatedItem.Url,
				Shift = relatedItem.Shift
			};
		}

		/// <summary>
		/// The stored shift is converted to float, and the provider name is derived from the URL on
		/// every conversion.
		/// </summary>
		public static RelatedItem ToRelatedItem(this RelatedEntity relatedEntity)
		{
			return new RelatedItem {
				Url = relatedEntity.Url,
				Shift = Convert.ToSingle(relatedEntity.Shift), 
				Provider = CommentProviderFactory.GetProviderFromUrl(relatedEntity.Url).ToString()
			};
		}

		/// <summary>
		/// Looks up entities by the video file name and converts each one, keeping the order the
		/// accessor returns.
		/// </summary>
		public static async Task<List<RelatedItem>> FindRelatedByFileInfo(this IRelatedCacheAccessor accessor,
			Zensatec.ClientModel.FileInformation fileInfo)
		{
			return (from a in await accessor.FindRelatedByFileName(fileInfo.ToVideoInformation().FileName) select
				ToRelatedItem(a)).ToList();
		}
		#endregion

		#region 弹幕
		/// <summary>
		/// The text mode enum is stored as its int value.
		/// </summary>
		public static CommentEntity ToCommentEntity(this DmItem dmItem)
		{
			return new CommentEntity
			{
				CID = dmItem.ID,
				Color = dmItem.Color,
				Message = dmItem.Message,
				Mode = (int)dmItem.Mode,
				Pool = dmItem.Pool,
				Time = dmItem.Time,
				Timestamp = dmItem.Timestamp,
				UserID = dmItem.UserID
			};
		}

		/// <summary>
		/// Casting the int back to TextMode does not check that the value is a defined member, and
		/// Time is narrowed to float.
		/// </summary>
		public static DmItem ToDmItem(this CommentEntity entity)
		{
			return new DmItem
			{
				ID = entity.CID,
				Color = entity.Color,
				Message = entity.Message,
				Mode = (TextMode)entity.Mode,
				Pool = entity.Pool,
				Time = Convert.ToSingle(entity.Time),
				Timestamp = entity.Timestamp,
				UserID = entity.UserID
			};
		}
		#endregion

		#region 发送弹幕
		/// <summary>
		/// The caller supplies the file name; ID and Timestamp are not carried into the send
		/// entity.
		/// </summary>
		public static SendCommentEntity ToSendCommentEntity(this DmItem dmItem, string fileName)
		{
			return new SendCommentEntity
			{
				FileName = fileName,
				Color = dmItem.Color,
				Message = dmItem.Message,
				Mode = (int)dmItem.Mode,
				Pool = dmItem.Pool,
				Time = dmItem.Time,
				UserID = dmItem.UserID
			};
		}

		/// <summary>
		/// ID and Timestamp keep their defaults on the resulting item, because the send entity does
		/// not hold them.
		/// </summary>
		public static DmItem ToDmItem(this SendCommentEntity entity)
		{
			return new DmItem
			{
				Color = entity.Color,
				Message = entity.Message,
				Mode = (TextMode)entity.Mode,
				Pool = entity.Pool,
				Time = Convert.ToSingle(entity.Time),
				UserID = entity.UserID
			};
		}
		#endregion
	}
}

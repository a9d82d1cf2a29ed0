/*
 * Handles the reply to a group-lookup request sent through HttpQueue, whose userData lists the
 * requested group ids and may carry a "<LAST>" marker. Each returned group that already exists in
 * the database has its name and fake flag synced, is saved if changed, is removed from
 * pendingUnknowns and is announced through SendGroupUpdateEvent. Requested ids left unmatched are
 * treated as absent: their fetch items are cleared and any stored group is marked deleted.
 * GetUnknowns then runs to continue the lookup chain.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using PoliteMangadexDL.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PoliteMangadexDL;
public partial class MangaDexComplex : SiteComplex
{
    private void _GetGroupInfo_cb(HttpQueue.Progress progress)
    {
        var result = (HttpQueue.GetResult)progress;
        var request = (HttpQueue.GetRequest)result.request;
        // The ids are copied into a set so matched ones can be removed. A null userData gives an
        // empty set, so no group is treated as absent.
        HashSet<string> reqGroups = request.userData == null
            ? []
            : [.. ((List<string>)request.userData)];

        // A failed download, like the JSON checks below, returns early, so the done progress
        // update and GetUnknowns are skipped for this reply.
        if (!result.success)
        {
            Log.Append(RTLog.ELevel.ERROR, "{0}: {1}: {2}", request.progressText, request.value, result.errMsg);
            return;
        }

        // The marker is removed before matching so it never counts as an absent group id.
        bool isLast = reqGroups.Contains("<LAST>");
        if (isLast) reqGroups.Remove("<LAST>");

        try
        {
            dynamic json = JsonConvert.DeserializeObject(result.page, jsonSettings);
            if (json == null)
            {
                Log.Append(RTLog.ELevel.ERROR, request.progressText + ": no valid JSON: " + result.page);
                return;
            }
            if ((string)json.result != "ok")
            {
                Log.Append(RTLog.ELevel.ERROR, "{0} result: {1}", request.progressText, json.result);
                return;
            }

            List<string> groupIds = [];
            // There could be several missing groups in this request; 
            foreach (var group in json.data)
            {
                bool modified = false;

                string groupId = (string)group.id;
                string groupName = (string)group.attributes.name;

                Database.Group? groupDb = Global.db?.GetGroup(groupId);
                if (groupDb != null)
                {
                    if (groupDb.name != groupName)
                    {
                        // A warning is logged only for a real rename. A "<unknown>" or blank
                        // stored name is filled in without a warning.
                        if (groupDb.name != "<unknown>" && !string.IsNullOrWhiteSpace(groupDb.name))
                        {
                            Log.Append(RTLog.ELevel.WARNING, "   Group '{0}' renamed to '{1}'", groupDb.name, groupName);
                        }
                        modified = true;
                        groupDb.name = groupName;
                    }
                    if (groupDb.fake != (bool)group.attributes.official)
                    {
                        modified = true;
                        groupDb.fake = (bool)group.attributes.official;
                        // A group whose fake flag turns true is also set to ignore. Clearing the
                        // flag leaves ignore as it was.
                        if (groupDb.fake)
                        {
                            groupDb.ignore = true;
                            Log.Append(RTLog.ELevel.WARNING, "New Fake Groups '{0}', Ignoring", groupDb.name ?? "???");
                        }
                    }

                    if (modified) { Global.db?.SaveGroup(groupDb); }

                    // An id that is in the response but not in the database stays in reqGroups. It
                    // then reaches the absent handling, where GetGroup finds nothing, so only its
                    // fetch item and pending entry are cleared.
                    groupIds.Add(groupId);
                    reqGroups.Remove(groupId);
                    pendingUnknowns.Remove(groupId);
                    SendGroupUpdateEvent(this, new(groupDb));
                }
            }

            // For example, if A, B and C were requested and only A and B matched, absentGroups is
            // [C].
            var absentGroups = reqGroups.ToList();
            Global.db?.RemoveFetchItems(groupIds);
            Global.db?.RemoveFetchItems([.. absentGroups]);

            foreach (var groupId in absentGroups)
            {
                pendingUnknowns.Remove(groupId);
                Database.Group? group = Global.db?.GetGroup(groupId);
                if (group != null)
                {
                    Log.Append(RTLog.ELevel.WARNING, "   Removing deleted group '" + group.name + "'");
                    group.deleted = true;
                    Global.db?.SaveGroup(group);
                    SendGroupUpdateEvent(this, new(group));
                }
            }
        }
        catch (Exception e)
        {
            // A parse error is logged without returning, so the progress update and GetUnknowns
            // still run.
            Log.Append(RTLog.ELevel.ERROR, "Groups request parse error: {0}", e.Message);
        }

        if (isLast)
            Global.progressUpdate?.Invoke(MainForm.eProgressType.done, request.progressText, 0, 0);

        GetUnknowns();
    }
}

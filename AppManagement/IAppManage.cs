/*
 * Contract for the settings store that AppManage implements. It exposes the data file's name and
 * folder, a version comparison, and groups kept as ID and name pairs. It also covers the selected
 * group, the display interval and two display modes. Removing a group takes an IGroupUsed that is
 * asked whether the group is still in use, and CheckFormat's flag defaults to false.
 */
using System.Collections.Generic;

using XmlManagement;
using TagManagement;

namespace AppManagement
{
    public interface IAppManage
    {

        #region プロパティ
        string AppFileName
        {
            get;
        }

        string AppFilePath
        {
            get;
        }

        #endregion

        #region メソッド

        int CheckVersion();

        List<KeyValuePair<int, string>> GetDatas();

        KeyValuePair<int, string> GetPair(int groupId);

        void Update(KeyValuePair<int, string> repPair);

        int Add(string groupName);

        void RemoveGroupId(int groupId, IGroupUsed tagManage);

        int Count();

        int FirstItemKey();

        void CheckGroupId(int groupId);

        int GetSelectedGroupId();

        void SetSelectedGroupId(int groupId);

        void CheckFormat(bool isRestore = false);

        float GetIntervalTime();

        void SetIntervalTime(float intervalTime);

        DisplayMode GetModifyDateDisplayMode();

        void SetModifyDateDisplayMode(DisplayMode mode);

        MouseOverMode GetMouseOverMode();

        void SetMouseOverMode(MouseOverMode mode);

        #endregion

    }
}

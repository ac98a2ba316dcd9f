using Peldevio.Remoting.Persistence;
using System.Collections.Generic;

namespace Peldevio.Remoting.User {
    /// @brief ユーザープロファイルのデリゲート
    /// @ingroup Remoting_User
    public interface IUserProfileDelegate {
        /// @brief 永続化ストレージのアクセサ
        /// @return 永続化ストレージのアクセサ
        IProfileStorageService StorageService { get; set; }
        /// @brief 指定されたパスへのマッピングを追加する
        /// @param user ユーザーモデル
        /// @param path プロパティの名前
        /// @param property マッピング対象のオブジェクト
        /// @param defaultValue プロパティのデフォルト値
        void AddPropertyMapping (IUserModel user, string path, IAssignable property, object defaultValue);
        /// @brief 指定されたマッピングを削除する
        /// @param user ユーザーモデル
        void RemovePropertyMapping (IUserModel user, IAssignable property);
        /// @brief 観測対象となっている値のキー一覧を返す
        /// @param user ユーザーモデル
        /// @return 現在観測しているプロパティの名前を返す
        IEnumerable<string> ObservedProperties (IUserModel user);
        /// @brief サーバー上には存在しないが、クライアント上でのみ存在する情報を補完する
        /// @param oldDatabaseValues サーバーから取得できた情報
        /// @return 補完された情報
        Dictionary<string, object> FillMissingValues (Dictionary<string, object> oldDatabaseValues);
        /// @brief ユーザーストレージ上の情報が変更された際に呼び出される処理を記述する
        /// @param user ユーザーモデル
        /// @param key ストレージキー
        /// @param val 値
        void OnUserPropertyStorageChanged (IUserModel user, string key, object val);
        /// @brief プロパティへのアクセッサのハブ
        /// @param property プロパティ
        /// @param value 設定する値
        void SetUserProperty (IAssignable property, object value);
        /// @brief プロパティへのアクセッサのハブ
        /// @param property プロパティ
        /// @param value 加算する値
        void AddUserProperty (IAssignable property, object value);
    }
}

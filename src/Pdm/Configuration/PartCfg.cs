using Briteza.Base.Object;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.Pdm.Configuration
{
    public class SinglePartSourceTypeCfg
    {
        private static readonly SinglePartSourceTypeCfg m_instance = new SinglePartSourceTypeCfg();
        private readonly IList<BritezaObject> m_lstCfg = CfgFile.Load("PartSourceTypeCfg.json");

        public static SinglePartSourceTypeCfg GetInstance() { return m_instance; }

        /// <summary>
        /// Sets "PartSourceType" from the first rule the entity meets.
        /// </summary>
        public void MatchPartSourceType(BritezaObject _entity)
        {
            CfgFile.MatchFirstRule(m_lstCfg, _entity, "PartSourceType");
        }
    }

    public class SingleDocCategoryCfg
    {
        private static readonly SingleDocCategoryCfg m_instance = new SingleDocCategoryCfg();
        private readonly IList<BritezaObject> m_lstCfg = CfgFile.Load("DocCategoryCfg.json");

        public static SingleDocCategoryCfg GetInstance() { return m_instance; }

        /// <summary>
        /// Sets "DocCategory" from the first rule the entity meets.
        /// </summary>
        public void MatchDocCategory(BritezaObject _entity)
        {
            CfgFile.MatchFirstRule(m_lstCfg, _entity, "DocCategory");
        }
    }

    public class SinglePartMatchRuleCfg
    {
        private static readonly SinglePartMatchRuleCfg m_instance = new SinglePartMatchRuleCfg();
        private readonly IList<BritezaObject> m_lstCfg = CfgFile.Load("PartMatchRuleCfg.json");

        public static SinglePartMatchRuleCfg GetInstance() { return m_instance; }

        /// <summary>
        /// The property names that identify the entity as a part. The rule limited to the entity's
        /// part source type wins and sets _bLimitType; otherwise the unlimited rule applies.
        /// </summary>
        public IList<String> GetPartMatchProps(BritezaObject _entity, ref Boolean _bLimitType)
        {
            String strSourceType = _entity.GetPropVal("PartSourceType");
            BritezaObject rule = m_lstCfg.FirstOrDefault(obj => obj.GetPropVal("PartSourceType") != "" && obj.GetPropVal("PartSourceType").Equals(strSourceType, StringComparison.OrdinalIgnoreCase));
            _bLimitType = rule != null;
            rule = rule ?? m_lstCfg.FirstOrDefault(obj => obj.GetPropVal("PartSourceType") == "");
            if (rule == null)
            {
                return new List<String>();
            }
            return rule.GetPropVal("matchProps").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }
    }
}

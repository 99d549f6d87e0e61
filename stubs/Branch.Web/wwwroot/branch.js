// Stands in for the Branch web SDK (branch.init): resolves the deep link the page was opened with from its query string.
const BranchParams = ['_branch_match_id', '_branch_referrer', '_branch_referring_link'];
const FirstSessionKey = 'branch_session_first';

const branch = {
    branchKey: null,
    sessionData: null,

    init(branchKey, options, callback) {
        if (typeof options === 'function') {
            callback = options;
            options = {};
        }
        if (!branchKey) {
            callback?.('Branch key is missing', null);
            return;
        }
        this.branchKey = branchKey;

        const url = new URL(window.location.href);
        const matchId = url.searchParams.get('_branch_match_id');
        const referringLink = url.searchParams.get('_branch_referring_link') ?? (matchId ? url.origin + url.pathname : null);
        const dataParsed = {};
        for (const [key, value] of url.searchParams) {
            if (!BranchParams.includes(key)) dataParsed[key] = value;
        }
        const firstSession = localStorage.getItem(FirstSessionKey) === null;
        localStorage.setItem(FirstSessionKey, '0');
        dataParsed['+clicked_branch_link'] = !!matchId;
        dataParsed['+is_first_session'] = firstSession;
        dataParsed['+match_guaranteed'] = !!matchId;
        if (referringLink) dataParsed['~referring_link'] = referringLink;

        if (matchId && !options?.no_journeys) {
            BranchParams.forEach(p => url.searchParams.delete(p));
            window.history.replaceState(window.history.state, '', url.toString());
        }

        this.sessionData = {
            data: JSON.stringify(dataParsed),
            data_parsed: dataParsed,
            has_app: null,
            identity: null,
            referring_identity: null,
            referring_link: referringLink
        };
        callback?.(null, this.sessionData);
    },

    data(callback) {
        callback?.(this.sessionData ? null : 'Branch is not initialized', this.sessionData);
    }
};

export default branch;

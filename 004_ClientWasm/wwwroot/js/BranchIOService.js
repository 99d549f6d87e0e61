// Starts the Branch SDK with the app's Branch key and returns the session data of the link that opened the app.
import branch from '../_content/Branch.Web/branch.js';

export function initBranchIO(branchKey) {
    return new Promise((resolve, reject) => {
        branch.init(branchKey, (err, data) => err ? reject(new Error(err)) : resolve(JSON.stringify(data)));
    });
}

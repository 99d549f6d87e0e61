// Stores the slices of video recordings in IndexedDB until they are uploaded.
const DbName = 'RecordingBlobs';
const StoreName = 'recordingBlobs';

const request = r => new Promise((resolve, reject) => {
    r.onsuccess = () => resolve(r.result);
    r.onerror = () => reject(r.error);
});

export function openDatabase() {
    const open = indexedDB.open(DbName, 1);
    open.onupgradeneeded = () => {
        const store = open.result.createObjectStore(StoreName, { keyPath: 'seq', autoIncrement: true });
        store.createIndex('recordingId', 'recordingId');
    };
    return request(open);
}

export function closeDatabase(db) {
    db.close();
}

const store = (db, mode) => db.transaction(StoreName, mode).objectStore(StoreName);

export async function writeRecordingBlobToDb(db, recordingId, blobUrl) {
    const blob = await (await fetch(blobUrl)).blob();
    URL.revokeObjectURL(blobUrl);
    await request(store(db, 'readwrite').add({ recordingId, blob, size: blob.size }));
}

export async function deleteAllRecordingDataByRecordingId(db, recordingId) {
    const index = store(db, 'readwrite').index('recordingId');
    const keys = await request(index.getAllKeys(IDBKeyRange.only(recordingId)));
    const s = store(db, 'readwrite');
    await Promise.all(keys.map(k => request(s.delete(k))));
}

export async function getRecordingDataTotalSize(db, recordingId) {
    const items = await request(store(db, 'readonly').index('recordingId').getAll(IDBKeyRange.only(recordingId)));
    return items.reduce((sum, item) => sum + item.size, 0);
}

export async function clearRecordingBlobObjectStore(db) {
    await request(store(db, 'readwrite').clear());
}

export async function createRecordingBlobObjectStoreEnumerable(db, recordingId) {
    const keys = await request(store(db, 'readonly').index('recordingId').getAllKeys(IDBKeyRange.only(recordingId)));
    let position = 0;
    return {
        async getNextRecordingData() {
            while (position < keys.length) {
                const item = await request(store(db, 'readonly').get(keys[position++]));
                if (item) return new Uint8Array(await item.blob.arrayBuffer());
            }
            return null;
        }
    };
}

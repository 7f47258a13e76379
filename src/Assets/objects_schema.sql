-- Object library database schema (ObjectFinder builds App.DBFile from this and objects_data.sql).
CREATE TABLE categories (
    id INTEGER PRIMARY KEY,
    name TEXT NOT NULL
);
CREATE TABLE subcategories (
    id INTEGER PRIMARY KEY,
    category_id INTEGER NOT NULL REFERENCES categories(id),
    name TEXT NOT NULL
);
-- zones: the climate zones the object grows in, comma separated ("3,4,5").
CREATE TABLE objects (
    id INTEGER PRIMARY KEY,
    subcategory_id INTEGER NOT NULL REFERENCES subcategories(id),
    common TEXT NOT NULL,
    botanical TEXT NOT NULL DEFAULT '',
    zones TEXT NOT NULL DEFAULT '',
    picture_id INTEGER NOT NULL DEFAULT 0,
    color TEXT NOT NULL DEFAULT '',
    soil TEXT NOT NULL DEFAULT '',
    description TEXT NOT NULL DEFAULT '',
    contributor TEXT NOT NULL DEFAULT '',
    image_url TEXT NOT NULL DEFAULT '',
    thumb_url TEXT NOT NULL DEFAULT ''
);
CREATE INDEX objects_subcategory ON objects(subcategory_id);
